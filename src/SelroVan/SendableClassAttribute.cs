using System;

namespace SelroVan
{
    /// <summary>
    /// Marks a class whose [Data] fields the Serializer sends as a nested value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
    public class SendableClassAttribute : Attribute
    {
    }
}
