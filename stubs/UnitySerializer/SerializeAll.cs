// Stands in for the UnitySerializer plug-in's attribute: marks a class whose fields are all serialized.
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class SerializeAll : Attribute
{
}
