/*
 * Keeps a Type array naming three helper components: the mouse, version and events bundle helpers.
 */
using System;
using UnityEngine;
using Utils.BundleHelper;

public class BundleHelpers : MonoBehaviour
{
    public Type[] saves = new Type[]
    {
        typeof(BundleMouseHelper),
        typeof(BundleVersionHelper),
        typeof(BundleEventsHelper)
    };
}
