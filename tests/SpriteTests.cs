using System;
using System.IO;
using System.Linq;
using ModManagement.Sprite;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModManagement.Tests
{
    /// <summary>SpriteGenerator.Generate as a game calls it, over a mod that the test makes.</summary>
    public sealed class SpriteTests : IDisposable
    {
        // No version node: a harmless mistake that is only reported.
        private const string Hero = """
            { "type": "sprite", "scale": 2, "layers": [{
                "name": "body", "tags": ["Character"],
                "subLayers": [{ "texture": "body", "tags": ["Skin"] }, { "material": "Glow", "texture": "shadow" }],
                "animations": [
                    { "name": "walk", "playMode": "LOOP", "rate": 2, "frames": [
                        { "uv": [0, 64, 32, 64] }, { "rate": 2, "uv": [32, 64, 32, 64], "trigger": "step" }] },
                    { "name": "jump", "playMode": "land", "rate": 4, "frames": [{ "uv": [0, 128, 32, 64] }] },
                    { "name": "land", "playMode": "STOP", "rate": 4, "frames": [{ "uv": [32, 128, 32, 64], "trigger": "landed" }] },
                    { "name": "spin", "playMode": "spin", "rate": 4, "frames": [{ "uv": [0, 128, 32, 64], "trigger": "turn" }] },
                    { "name": "hop", "playMode": "fly", "rate": 4, "frames": [{ "uv": [0, 128, 32, 64] }] }
                ] }] }
            """;

        /// <summary>
        /// A new folder for each test keeps generated materials and sprites in one test from being
        /// found in another.
        /// </summary>
        private readonly TestMods _folder = new TestMods();
        private readonly IMod _mod;
        private readonly Material _glow = new Material { name = "Glow" };

        public SpriteTests()
        {
            var dir = _folder.AddMod("m");
            File.WriteAllText(Path.Combine(dir, "hero.json"), Hero);
            // The height of 128 is what flips uv rows: a uv y of 64 becomes rect y 128 - 64 = 64,
            // and 128 becomes 0.
            TestMods.WritePng(Path.Combine(dir, "body.png"), 64, 128);
            TestMods.WritePng(Path.Combine(dir, "shadow.png"), 64, 128);
            _mod = new ModManager(_folder.path, new ModManager.TextureSettings()).GetMod("m");
            // Glow must be registered under the exact name the Hero definition's sub-layer uses,
            // before Generate runs.
            _mod.AddMaterial(_glow, "Glow");
        }

        public void Dispose() => _folder.Dispose();

        /// <summary>
        /// The 16 pixels per unit passed here are checked later as every frame sprite's
        /// pixelsPerUnit.
        /// </summary>
        private ISpriteBehavior Generate(bool logErrors = true, bool logInfo = false)
        {
            return SpriteGenerator.Generate(_mod, "hero", new Material { name = "default" }, 16f, logErrors, logInfo);
        }

        /// <summary>
        /// Console.Out is restored in finally, so a throwing action cannot leave later tests
        /// writing into this buffer; empty lines are dropped before comparing.
        /// </summary>
        private static string[] Log(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        private SpriteRenderer Renderer(ISpriteBehavior sprite, string tag) => sprite.GetTaggedGameObjects(tag)[0].GetComponent<SpriteRenderer>();

        [Fact]
        public void DefinitionWithAMissingNodeIsReportedAndStillGenerated()
        {
            ISpriteBehavior sprite = null;
            // The only warning expected is the one for the missing version node; a missing
            // material on the body sub-layer is not reported as an error.
            Assert.Equal(new[] { "Warning: Mod m, Sprite hero is missing its version node" }, Log(() => sprite = Generate()));
            Assert.Equal("hero", sprite.Name);
            Assert.True(sprite.HasAnimation("land"));

            // With logErrors off, nothing is printed at all. With logInfo on, frame generation and
            // the fallback to the default material are reported instead.
            Assert.Empty(Log(() => Generate(logErrors: false)));
            var info = Log(() => Generate(logErrors: false, logInfo: true));
            Assert.Contains(info, x => x.StartsWith("Mod m, Sprite hero Generating frame: "));
            Assert.Contains("Mod m, Sprite hero is missing its material node and will revert to default", info);
        }

        [Fact]
        public void GeneratesTheHierarchyMaterialsAndFrameSprites()
        {
            var sprite = Generate();
            // Tags are matched regardless of case: the definition says Character and Skin, and the
            // queries use character and SKIN. Material lookups likewise match glow and Default.
            var layer = sprite.GetTaggedGameObjects("character").Single().transform;
            var container = layer.parent;
            Assert.Same(sprite.ParentGameObject.transform, container.parent);
            // The layer hangs under a container whose parent is the root, and the definition's
            // "scale": 2 lands on that container.
            Assert.Equal(2f, container.localScale.x);

            var body = sprite.GetTaggedGameObjects("SKIN").Single();
            var shadow = sprite.GetGameObjectsWithMaterial("glow").Single();
            Assert.Equal(new[] { body }, sprite.GetGameObjectsWithMaterial("Default"));
            Assert.Empty(sprite.GetTaggedGameObjects("unknown"));
            Assert.Empty(sprite.GetGameObjectsWithMaterial("unknown"));
            Assert.Same(layer, shadow.transform.parent);
            // The second sub-layer sits 0.0001 lower in z than the first.
            Assert.Equal((0f, -0.0001f), (body.transform.localPosition.z, shadow.transform.localPosition.z));

            var bodyMaterial = body.GetComponent<SpriteRenderer>().sharedMaterial;
            var shadowMaterial = shadow.GetComponent<SpriteRenderer>().sharedMaterial;
            // Materials are stored as material name dot texture name. The body sub-layer names no
            // material, so it gets "default.body" from the Material passed to Generate.
            Assert.Same(_mod.LoadMaterial("default.body"), bodyMaterial);
            Assert.Same(_mod.LoadMaterial("Glow.shadow"), shadowMaterial);
            // The shadow gets a copy of Glow carrying the shadow texture; the registered Glow
            // itself keeps its name.
            Assert.NotSame(_glow, shadowMaterial);
            Assert.Equal("Glow", _glow.name);
            Assert.Same(_mod.LoadTexture("shadow"), shadowMaterial.mainTexture);

            // Frame sprites are named sprite.layer.clip.subLayer.frame, so walk.1.1 is the shadow
            // sub-layer at walk's second frame, cut from uv [32, 64, 32, 64].
            var frame = _mod.LoadSprite("hero.body.walk.1.1");
            Assert.Same(_mod.LoadTexture("shadow"), frame.texture);
            Assert.Equal(new Rect(32, 64, 32, 64), frame.rect);
            Assert.Equal(16f, frame.pixelsPerUnit);
            Assert.Equal(new Rect(32, 0, 32, 64), _mod.LoadSprite("hero.body.land.0.0").rect);
            // Right after Generate, the body already shows the first clip's first frame, without
            // any step.
            Assert.Same(_mod.LoadSprite("hero.body.walk.0.0"), body.GetComponent<SpriteRenderer>().sprite);
        }

        [Fact]
        public void AnimatesThroughTheFrameLoop()
        {
            var sprite = Generate();
            var body = Renderer(sprite, "skin");
            var shadow = sprite.GetGameObjectsWithMaterial("glow")[0].GetComponent<SpriteRenderer>();
            var events = new System.Collections.Generic.List<string>();
            sprite.OnAnimationTrigger = x => events.Add("trigger " + x);
            sprite.OnAnimationComplete = x => events.Add("complete " + x);
            ((SpriteBehavior)sprite).OnAnimationComplete = () => events.Add("complete");

            // walk: clip rate 2 at 0.25 s a frame takes two steps for frame 0 and, at frame rate 2,
            // one for frame 1, then loops.
            FrameLoop.Step(0.25f);
            Assert.Same(_mod.LoadSprite("hero.body.walk.0.0"), body.sprite);
            FrameLoop.Step(0.25f);
            Assert.Same(_mod.LoadSprite("hero.body.walk.0.1"), body.sprite);
            Assert.Same(_mod.LoadSprite("hero.body.walk.1.1"), shadow.sprite);
            // At 0.75 s frame 1's 0.25 s is over and walk loops to frame 0. The only event is
            // step, fired when frame 1 was entered.
            FrameLoop.Step(0.25f);
            Assert.Same(_mod.LoadSprite("hero.body.walk.0.0"), body.sprite);
            Assert.Equal(new[] { "trigger step" }, events);

            // jump names land as its next clip, and land stops.
            events.Clear();
            sprite.PlayAnimation("jump");
            Assert.Equal("jump", sprite.Current);
            // PlayAnimation shows the new clip's first frame at once.
            Assert.Same(_mod.LoadSprite("hero.body.jump.0.0"), body.sprite);
            FrameLoop.Step(0.25f);
            Assert.Same(_mod.LoadSprite("hero.body.land.0.0"), body.sprite);
            FrameLoop.Step(0.25f);
            Assert.False(sprite.IsPlaying);
            FrameLoop.Step(0.25f);
            // After the first step, jump ends and land starts, firing landed. After the second,
            // land stops. The third step adds nothing. Both named completions carry jump, the clip
            // given to PlayAnimation, even when land ends.
            Assert.Equal(new[] { "complete", "complete jump", "trigger landed", "complete", "complete jump" }, events);

            // A clip naming itself starts over, and one naming no clip halts like STOP.
            events.Clear();
            sprite.PlayAnimation("spin");
            FrameLoop.Step(0.25f);
            // The first turn fires from PlayAnimation itself entering frame 0; after 0.25 s at
            // rate 4 the clip completes and restarts, firing turn again.
            Assert.Equal(new[] { "trigger turn", "complete", "complete spin", "trigger turn" }, events);
            events.Clear();
            sprite.PlayAnimation("hop");
            FrameLoop.Step(0.25f);
            FrameLoop.Step(0.25f);
            Assert.False(sprite.IsPlaying);
            // The second step adds no event, because a halted clip stays silent.
            Assert.Equal(new[] { "complete", "complete hop" }, events);

            // Stop holds the frame, and PlayAnimation() resumes it.
            sprite.PlayAnimation("walk");
            sprite.StopAnimation();
            FrameLoop.Step(0.25f);
            FrameLoop.Step(0.25f);
            Assert.Same(_mod.LoadSprite("hero.body.walk.0.0"), body.sprite);
            sprite.PlayAnimation();
            Assert.True(sprite.IsPlaying);
            FrameLoop.Step(0.25f);
            FrameLoop.Step(0.25f);
            // After resuming, 0.5 s at walk's rate of 2 reaches frame 1.
            Assert.Same(_mod.LoadSprite("hero.body.walk.0.1"), body.sprite);
            Assert.False(sprite.HasAnimation("run"));
        }

        [Fact]
        public void FlipsFadesAndDisposes()
        {
            var sprite = Generate();
            var container = sprite.GetTaggedGameObjects("character")[0].transform.parent;
            sprite.IsFlipped = true;
            Assert.True(sprite.IsFlipped);
            // Flipping negates the container's x scale, so the definition's scale of 2 becomes -2
            // and back.
            Assert.Equal(-2f, container.localScale.x);
            sprite.IsFlipped = false;
            Assert.Equal(2f, container.localScale.x);

            sprite.Alpha = 0.25f;
            var renderers = new[] { Renderer(sprite, "skin"), sprite.GetGameObjectsWithMaterial("glow")[0].GetComponent<SpriteRenderer>() };
            Assert.All(renderers, x => Assert.Equal(0.25f, x.color.a));

            var root = sprite.ParentGameObject;
            sprite.Dispose();
            // The step after Dispose checks that the destroyed behaviour leaves the frame loop
            // without error.
            FrameLoop.Step(1f);
            // This uses == rather than Assert.Null, because only the overloaded operator counts a
            // destroyed object as null.
            Assert.True(root == null);
            Assert.False(sprite.IsPlaying);
            Assert.All(renderers, x => Assert.Null(x.sprite));
        }

        [Fact]
        public void MeshGeneratorBuildsOneQuadPerRect()
        {
            // Each int4 is x, y, width, height in texture pixels, over a 64 by 128 texture at 16
            // pixels per unit.
            var meshes = SpriteMeshGenerator.Generate(new[] { new int4(0, 64, 32, 64), new int4(32, 128, 16, 32) }, new int2(64, 128), 16f);

            Assert.Equal(2, meshes.Length);
            var mesh = meshes[1];
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, mesh.indices);
            Assert.Equal(MeshTopology.Triangles, mesh.topology);
            Assert.All(mesh.normals, x => Assert.Equal(new float3(0, 0, -1), x));
            // 16 by 32 pixels at 16 per unit makes a quad 1 wide and 2 high, centred on x and
            // standing on y = 0.
            Assert.Equal(new[] { new float3(-0.5f, 0, 0), new float3(-0.5f, 2, 0), new float3(0.5f, 2, 0), new float3(0.5f, 0, 0) }, mesh.vertices);

            float bx = 0.05f / 64, by = 0.05f / 128;
            // The u range is 32/64 = 0.5 to 48/64 = 0.75, and the v range is (128 - 128)/128 = 0
            // to 32/128 = 0.25. Each edge is inset by 0.05 pixel, and each uv's z repeats its
            // vertex's y.
            var expected = new[] { (0.5f + bx, by, 0f), (0.5f + bx, 0.25f - by, 2f), (0.75f - bx, 0.25f - by, 2f), (0.75f - bx, by, 0f) };
            Assert.Equal(expected, mesh.GetUVs(0).Select(x => (x.x, x.y, x.z)), (a, b) =>
                Math.Abs(a.Item1 - b.Item1) < 1e-6 && Math.Abs(a.Item2 - b.Item2) < 1e-6 && a.Item3 == b.Item3);
            // The first rect, 32 by 64 pixels, gives 2 by 4 units, so its third vertex is (1, 4,
            // 0).
            Assert.Equal(new float3(1, 4, 0), meshes[0].vertices[2]);
        }

        [Fact]
        public void ConvertsAWholeTextureToASprite()
        {
            var texture = _mod.LoadTexture("body");
            var sprite = SpriteGenerator.ConvertTextureToSprite(texture, 100);
            Assert.Same(texture, sprite.texture);
            Assert.Equal(new Rect(0, 0, 64, 128), sprite.rect);
            Assert.Equal((0.5f, 0.5f, 100f), (sprite.pivot.x, sprite.pivot.y, sprite.pixelsPerUnit));
            // A null texture gives a sprite with an all-zero rect rather than an exception.
            Assert.Equal(new Rect(0, 0, 0, 0), SpriteGenerator.ConvertTextureToSprite(null, 100).rect);
        }
    }
}
