/*
 * Defines a named, disposable sprite tied to a parent GameObject; callers play animations by name,
 * get string callbacks, find GameObjects by material name or tag, and set flip and alpha.
 */
using System;
using UnityEngine;

namespace ModManagement.Sprite
{
    public interface ISpriteBehavior : IDisposable
    {
        string Name { get; }
        GameObject ParentGameObject { get; }
        Action<string> OnAnimationTrigger { get; set; }
        Action<string> OnAnimationComplete { get; set; }

        bool HasAnimation(string name);

        void PlayAnimation(string name);

        void PlayAnimation();
        void StopAnimation();

        GameObject[] GetGameObjectsWithMaterial(string materialName);
        GameObject[] GetTaggedGameObjects(string tag);

        bool IsPlaying { get; }
        bool IsFlipped { get; set; }
        float Alpha { get; set; }
        string Current { get; }
    }
}
