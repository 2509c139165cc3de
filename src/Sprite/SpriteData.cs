using System;
using Unity.Mathematics;

namespace ModManagement.Sprite
{
    [Serializable]
    public struct Sprite
    {
        public string type; // should always be "sprite"
        public string version; // version of json format, currently should be version 1.0
        public string name; // name of sprite
        public float scale; // scale factor used after loading image and translating coordinates
        public SpriteLayer[] layers; // one or more layers with each having separate animations
    }

    [Serializable]
    public struct SpriteLayer
    {
        public string name; // name of layer
        public string[] tags; // optional tags assigned to layer and applied to game objects
        public SpriteSubLayer[] subLayers; // material and texture for layer
        public SpriteAnimation[] animations; // list of animations for this (each) layer
    }

    [Serializable]
    public struct SpriteSubLayer
    {
        public string material;
        public string texture;
        public string[] tags; // optional tags assigned to sub layer and applied to game objects
    }

    [Serializable]
    public struct SpriteAnimation
    {
        public string name; // name of animation for selection
        public string playMode; // play modes: Stop, StopSetFrame0, StopSetFrameEnd, Loop, PingPong
        public float rate;
        public SpriteFrame[] frames;  // frames to play in order
    }

    [Serializable]
    public struct SpriteFrame
    {
        public float rate; // time rate at frame in seconds
        public int4 uv; // UV texture mapping x, y, w, h
        public string trigger; // forward an OnAnimationTrigger event during play (optional)
    }
}
