/*
 * Runs the facility upgrade tree. Each UpgradeConfig is a node with an ID, a cost and prerequisite
 * nodes. Its Apply checks the prerequisites, the player's gold and whether the node is done, then
 * takes the gold and calls Upgrade. Upgrade records the ID as a bit in the facility's Upgraded
 * mask, applies the type's effect to that player's facility or day, and broadcasts the facility to
 * clients. ToKey maps each type to its localization key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Store;

public static class UpgradeTypeExt {
    public static string ToKey(this UpgradeType type) {
        switch (type) {
            case UpgradeType.GamingHouse : return "upgrade.type.gaming_house";
            case UpgradeType.Training : return "upgrade.type.training";
            case UpgradeType.Simulation : return "upgrade.type.simulation";
            case UpgradeType.RecruitLimit : return "upgrade.type.recruit_limit";
            case UpgradeType.RecruitCost : return "upgrade.type.recruit_cost";
            case UpgradeType.RecruitSpeed : return "upgrade.type.recruit_speed";
            case UpgradeType.RecruitTypeScouter : return "upgrade.type.recruit_type_scouter";
            case UpgradeType.RecruitTypeVeteran : return "upgrade.type.recruit_type_veteran";
            case UpgradeType.RecruitTypeRookie : return "upgrade.type.recruit_type_rookie";
            case UpgradeType.RecruitTypeSuperRookie : return "upgrade.type.recruit_type_super_rookie";
            case UpgradeType.SponserLimit : return "upgrade.type.sponser_limit";
            case UpgradeType.SponserType : return "upgrade.type.sponser_type";
            case UpgradeType.EquipMake : return "upgrade.type.equip_make";
            case UpgradeType.EquipCost : return "upgrade.type.equip_cost";
            case UpgradeType.EquipSlot : return "upgrade.type.equip_slot";
            case UpgradeType.EquipSpeed : return "upgrade.type.equip_speed";
            case UpgradeType.ContractCost : return "upgrade.type.contract_cost";
            case UpgradeType.Property : return "upgrade.type.property";
            case UpgradeType.CategoryNewChamp : return "upgrade.type.training_category";
            case UpgradeType.MaxActivity : return "upgrade.type.activity_count";
            case UpgradeType.MaxStrategy : return "upgrade.type.strategy_count";
            case UpgradeType.StrategyCombo : return "upgrade.type.strategy_combo";
            case UpgradeType.StrategyDistance : return "upgrade.type.strategy_distance";
        }
        // Types without a case give the empty string.
        return "";
    }

    public static void Upgrade(this UpgradeType type, int index, int id) {
        var facility = Global.Get<TodayData>(index).Facility;
        // Each ID owns one bit of a 64-bit mask. C# uses only the low six bits of the shift count,
        // so IDs must stay within 0 to 63 or they alias; ID 64, for example, shares bit 0.
        if((facility.Upgraded & 1L << id) != 0L) {
            return;
        }
        // The bit is set before the effect runs, so a repeated call for the same ID returns above
        // without applying the effect twice.
        facility.Upgraded |= 1L << id;
        switch(type) {
            case UpgradeType.GamingHouse: {
                facility.AthleteLimit += 2;
            } break;
            case UpgradeType.Training: {
                facility.TrainingLimit++;
                break;
            }
            case UpgradeType.Simulation: {
                // Besides raising the limit, this gives the player one more simulation for the
                // current day.
                Global.Get<TodayData>(index).RemainSimulation++;
                facility.SimulationLimit++;
                break;
            }
            case UpgradeType.RecruitLimit: {
                facility.RecruitLimit++;
                break;
            }
            case UpgradeType.RecruitCost: {
                // RecruitConfig reads RecruitCost as a percent discount, so two upgrades give 20
                // percent off both recruit costs and their salaries.
                facility.RecruitCost += 10;
                break;
            }
            case UpgradeType.RecruitSpeed: {
                facility.RecruitSpeed++;
                break;
            }
            case UpgradeType.RecruitTypeScouter: {
                // Recruit types take bit 1 for scouter, 2 for rookie, 3 for veteran and 4 for
                // super rookie; this method never sets bit 0.
                facility.RecruitUsable |= 1 << 1;
                break;
            }
            case UpgradeType.RecruitTypeVeteran: {
                facility.RecruitUsable |= 1 << 3;
                break;
            }
            case UpgradeType.RecruitTypeRookie: {
                facility.RecruitUsable |= 1 << 2;
                break;
            }
            case UpgradeType.RecruitTypeSuperRookie: {
                facility.RecruitUsable |= 1 << 4;
                break;
            }
            case UpgradeType.SponserLimit: {
                facility.SponserLimit++;
                break;
            }
            case UpgradeType.EquipMake:
            case UpgradeType.EquipSlot: {
                // EquipSlotLimit is read before it is raised, so with a limit of 2, slot
                // Makings[2] is set to Wait and the limit becomes 3. Makings needs an entry at
                // that index.
                Global.Get<TodayData>(index).Makings[facility.EquipSlotLimit].State = MakingState.Wait;
                facility.EquipSlotLimit++;
                break;
            }
            case UpgradeType.EquipSpeed: {
                // Speed grows by 5, except by 10 from exactly 20: 15, 20, 30, 35.
                if(facility.EquipSpeed == 20) {
                    facility.EquipSpeed+=10;
                } else {
                    facility.EquipSpeed+=5;
                }
                break;
            }
            case UpgradeType.EquipCost: {
                facility.EquipCost++;
                break;
            }
            case UpgradeType.ContractCost: {
                facility.ContractCost += 10;
                break;
            }
            case UpgradeType.Property: {
                facility.Property += 10;
                break;
            }
            case UpgradeType.CategoryNewChamp: {
                facility.CanUseCategoryNew = true;
                break;
            }
            case UpgradeType.MaxActivity: {
                facility.MaxActivity++;
                // The new activity can also be used on the current day.
                Global.Get<TodayData>(index).RemainActivity++;
                break;
            }
            case UpgradeType.MaxStrategy: {
                facility.MaxStrategy++;
                break;
            }
            case UpgradeType.StrategyCombo: {
                facility.CanUseComboStrategy = true;
                break;
            }
            case UpgradeType.StrategyDistance: {
                facility.CanUseDistanceStrategy = true;
                break;
            }
        }
        // Types with no case here, such as SponserType, only set the bit before this broadcast.
        NetworkHandler.Instance.BroadcastToClient<SyncFacilityPacket>(new SyncFacilityPacket() {
            ID = index,
            Facility = facility
        });
    }
}

[CreateAssetMenu (fileName = "UpgradeConfig", menuName = "DataConfig/UpgradeConfig")]
public class UpgradeConfig : ScriptableObject {
    public int ID;
    public Sprite Icon;
    public UpgradeType Type;
    public int Level;
    public int Cost;
    public List<UpgradeConfig> Pre;

    /// <summary>
    /// Every prerequisite's bit must be set; an empty Pre list passes.
    /// </summary>
    public bool OkPre(int index) {
        var val = Global.Get<TodayData>(index).Facility.Upgraded;
        foreach(var pre in Pre) {
            if((val & 1L << pre.ID) == 0L) {
                return false;
            }
        }
        return true;
    }

    public bool IsDone(int index) {
        return (Global.Get<TodayData>(index).Facility.Upgraded & 1L << ID) != 0L;
    }

    public void Apply(int index) {
        // Any failed check returns without charging gold or publishing the event.
        if(!OkPre(index)) {
            return;
        }
        if(Global.Get<TodayData>(index).Gold < Cost) {
            return;
        }
        if(IsDone(index)) {
            return;
        }
        // Gold is taken here, before the upgrade runs; Upgrade itself never touches gold.
        Global.Get<TodayData>(index).AddGold(-Cost);
        Type.Upgrade(index, ID);
        EventHandler.Publish(new DoneUpgradeEvent());

        // A client applies the upgrade locally and also sends the node ID to the server.
        if(NetworkHandler.Instance.State == NetworkConnectState.Client) {
            NetworkHandler.Instance.SendToServer<TryUpgradePacket>(new TryUpgradePacket {
                ID = ID
            });
        }
    }
}
