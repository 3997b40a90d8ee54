// Stand-in for the sensor glove device (Melvidex.CGlove): it takes each frame from its caller, hands it to the
// subscribers, and reports a reset when told to.
using System;
using UnityEngine;

namespace Melvidex.CGlove
{
    public enum Fingerpart
    {
        thumbBase, thumbCenter, thumbTop, indexBase, indexCenter, indexTop, middleBase, middleCenter, middleTop,
        ringBase, ringCenter, ringTop, pinkyBase, pinkyCenter, pinkyTop
    }

    public struct Rotation
    {
        public Quaternion absolute;
    }

    public class GloveData
    {
        public Rotation wristRotation;
        public Rotation[] rotations;    // one per Fingerpart
        public float[] forces;          // one per Fingerpart

        public Rotation this[Fingerpart part] => rotations[(int)part];
        public float GetForce(Fingerpart part) => forces[(int)part];
    }

    public class Glove
    {
        public static Glove Any { get; } = new Glove();
        public static GloveData AnyData => Any.data;

        public GloveData data;
        event Action<Glove> onData, onReset;

        public void Subscribe(Action<Glove> callback) => onData += callback;
        public void SubscribeOnReset(Action<Glove> callback) => onReset += callback;

        public void Receive(GloveData frame)
        {
            data = frame;
            onData?.Invoke(this);
        }

        public void Reset() => onReset?.Invoke(this);
    }
}
