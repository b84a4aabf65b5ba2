/*
 * Carries a contract answer: athlete IDs to renew or release.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ContractConfirmPacket : TFMPacket
{
    public int NewsID;
    public HashSet<int> Ok;
    public HashSet<int> Cancel;
}
