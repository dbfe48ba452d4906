/*
 * Empty marker attribute for declarations whose elements may be null.
 */
using System;

namespace AR
{
    internal class ItemCanBeNullAttribute : Attribute
    {
    }
}
