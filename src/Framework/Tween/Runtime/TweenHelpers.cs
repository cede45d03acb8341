/*
 * Declares what a tweened value must offer: a step taking a float percentage, a duration, a
 * time-scale flag, a target check and a finish call.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;


#pragma warning disable CS0219, CS0168, CS0162, CS0067, CS0414	//Unused variable warnings

namespace UnityEngine.UI.Extensions.Tweens
{
    /// <summary>
    /// Tween info
    /// </summary>
    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);
        bool ignoreTimeScale { get; }
        float duration { get; }
        bool ValidTarget();
        void Finished();
    }
}
