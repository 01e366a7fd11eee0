/*
 * Resolves every deserialized type by its name within one fixed assembly and ignores the assembly
 * name recorded in the stream; Type.GetType returns null when the type is not found there.
 */
using System;
using System.Runtime.Serialization;

public class SerializationBinderFromUnityToFL : SerializationBinder
{
    private string _assemblyName;
    public SerializationBinderFromUnityToFL(string assemblyName)
    {
        _assemblyName = assemblyName;
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
        return Type.GetType(typeName + ", " + _assemblyName);
    }
}
