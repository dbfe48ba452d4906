/*
 * Declares an internal attribute with no members and default usage rules.
 */
using System;

internal class AllowNullAttribute : Attribute
{
}
