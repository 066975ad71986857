// Stands in for the UnitySerializer plug-in's attribute: marks a member that is not serialized.
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DoNotSerialize : Attribute
{
}
