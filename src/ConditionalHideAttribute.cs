/*
 * A PropertyAttribute that carries settings for a property drawer: a source field name, an
 * optional second field name, and HideInInspector and Inverse flags. It can be placed on fields,
 * properties, classes and structs.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property |
    System.AttributeTargets.Class | System.AttributeTargets.Struct, Inherited = true)]
public class ConditionalHideAttribute : PropertyAttribute
{
    public string ConditionalSourceField = string.Empty;
    public bool HideInInspector;
    public bool Inverse;
    public string ConditionalSourceField2 = string.Empty;

    /// <summary>
    /// Every constructor sets Inverse. ConditionalSourceField2 is set by none of them and stays
    /// empty unless given as a named argument.
    /// </summary>
    public ConditionalHideAttribute(string conditionalSourceField)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.HideInInspector = false;
        this.Inverse = false;
    }

    public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.HideInInspector = hideInInspector;
        this.Inverse = false;
    }

    public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector, bool inverse)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.HideInInspector = hideInInspector;
        this.Inverse = inverse;
    }

    /// <summary>
    /// Leaves the source field empty, so only the HideInInspector flag carries a setting.
    /// </summary>
    public ConditionalHideAttribute (bool hideInInspector = false)
    {
        this.ConditionalSourceField = string.Empty;
        this.HideInInspector = hideInInspector;
        this.Inverse = false;
    }
}
