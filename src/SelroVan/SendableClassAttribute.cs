using System;

namespace SelroVan
{
    // Marks a class whose [Data] fields the Serializer sends as a nested value.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
    public class SendableClassAttribute : Attribute
    {
    }
}
