using System;
using UnityEngine;
// USAGE: [ReadOnly] Set in field
[AttributeUsage(AttributeTargets.Field, Inherited = true)]
public class ReadOnlyAttribute : PropertyAttribute {

}
