/*
 * Attribute that names a Resources path for a view prefab. Instantiate only loads the asset
 * through Resources.Load, without creating an instance, and returns null if no asset is at that
 * path.
 */
using System;
using UnityEngine;

namespace _Combo
{

    public class ViewPrefabAttribute : Attribute
    {
        string Path { get; }

        public ViewPrefabAttribute(string path)
        {
            Path = path;
        }

        public UnityEngine.Object Instantiate()
        {
            return Resources.Load(Path);
        }

    }

}
