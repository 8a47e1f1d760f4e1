using UnityEngine;

/// <summary>
/// Definitions
/// </summary>
public class ItemDefinition : MonoBehaviour
{

    /// <summary>
    /// This variable will be delivered to every BAR item this component is attached to.
    /// This variable sets the item TYPE
    /// </summary>
    public ItemType type;

    /// <summary>
    /// This variable sets the probability wether this item will be delivered or not. From 0 to 100%
    /// </summary>
    public float probability = 100;

    /// <summary>
    /// Types of Items
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// Values are numbered by position from SCATTER = 0, so inserting or reordering entries
        /// changes the integer of every later type.
        /// </summary>
        SCATTER,
        CHEST,
        WILD,
        BAR1,
        BAR2,
        BAR3,
        CHERRY,
        LEMON,
        PLUM,
        PINEAPPLE,    
        MELON,
        UNDEFINED,
        ANY_BAR_TYPE
    }
}
