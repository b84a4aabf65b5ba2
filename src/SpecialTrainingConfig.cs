/*
 * Inspector-set costs for each kind of special training, a normal gain, and a chance SuperProb of
 * the larger SuperGet.
 */
using UnityEngine;

[CreateAssetMenu (fileName = "SpecialTrainingConfig", menuName = "DataConfig/SpecialTrainingConfig")]
public class SpecialTrainingConfig : ScriptableObject {
    public int StatCost;
    public int ExpCost;
    public int ExpChangeRandomCost;
    public int ExpChangeCategoryCost;
    public int Get;
    public float SuperProb;
    public int SuperGet;
}
