/*
 * Links a property table with the costs of changing one property or all of them.
 */
using UnityEngine;

[CreateAssetMenu (fileName = "PropertyTrainingConfig", menuName = "DataConfig/PropertyTrainingConfig")]
public class PropertyTrainingConfig : ScriptableObject {
    public PropertyConfig Property;
    public int SingleChangeCost;
    public int AllChangeCost;
}
