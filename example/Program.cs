// The game's part: load the mods, generate the example sprite, play it through the engine's frame
// loop (here the stand-in's FrameLoop.Step) and print what the game sees.
using System;
using System.IO;
using ModManagement;
using ModManagement.Sprite;
using UnityEngine;

var modsFolder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "mods");
using var manager = new ModManager(modsFolder, new ModManager.TextureSettings
{
    filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp
});
var mod = manager.GetMod("example");
var sprite = SpriteGenerator.Generate(mod, "hero", new Material { name = "default" }, 32f);
var body = sprite.GetTaggedGameObjects("skin")[0].GetComponent<SpriteRenderer>();
sprite.OnAnimationTrigger = trigger => Console.WriteLine($"  trigger {trigger}");
sprite.OnAnimationComplete = clip => Console.WriteLine($"  complete {clip}");

void Play(string clip, int frames)
{
    Console.WriteLine($"play {clip}");
    sprite.PlayAnimation(clip);
    for (var i = 1; i <= frames; i++)
    {
        FrameLoop.Step(1f / 16);
        var rect = body.sprite.rect;
        Console.WriteLine($"frame {i}: shows ({rect.x}, {rect.y}, {rect.width}, {rect.height}), playing {sprite.IsPlaying}");
    }
}

Play("walk", 6);
Play("jump", 6);
sprite.IsFlipped = true;
sprite.Alpha = 0.5f;
Console.WriteLine($"flipped {sprite.IsFlipped}, alpha {body.color.a}");
sprite.Dispose();
Console.WriteLine($"disposed, sprite shown: {body.sprite != null}");
