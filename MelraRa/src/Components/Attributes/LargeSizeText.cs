/*
 * Marker attribute for fields; it holds no data or behavior itself.
 */
using System;

namespace Components.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class LargeSizeText : Attribute
    {
    }
}
