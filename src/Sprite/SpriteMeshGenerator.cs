/*
 * Builds one quad Mesh for each pixel rectangle of a texture atlas. A Unity job fills shared
 * native buffers with four vertices, four normals, four UVs and six indices per rectangle. The job
 * is scheduled and completed at once, so Generate runs synchronously. Each rectangle's slice of
 * the buffers is then copied into its own Mesh, and all the native arrays are disposed before the
 * meshes are returned.
 */
using System.Linq;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace ModManagement.Sprite
{
    public static class SpriteMeshGenerator
    {
        public static Mesh[] Generate(int4[] input, int2 textureSize, float pixelsPerUnit)
        {
            var job = new SpriteMeshGeneratorJob()
            {
                input = new NativeArray<int4>(input, Allocator.TempJob),
                textureSize = textureSize,
                pixelsPerUnit = pixelsPerUnit,
                vertices = new NativeArray<float3>(input.Length * 4, Allocator.TempJob, NativeArrayOptions.ClearMemory),
                indices = new NativeArray<int>(input.Length * 6, Allocator.TempJob, NativeArrayOptions.ClearMemory),
                normals = new NativeArray<float3>(input.Length * 4, Allocator.TempJob, NativeArrayOptions.ClearMemory),
                uvs = new NativeArray<float3>(input.Length * 4, Allocator.TempJob, NativeArrayOptions.ClearMemory),
            };

            var handle = job.Schedule();
            // Complete must come before the main thread reads the job's arrays; reading them
            // earlier fails the job safety checks.
            handle.Complete();
            var result = Enumerable.Range(0, input.Length).Select(index =>
            {
                var vertexIndex = index * 4;
                
                var mesh = new Mesh();
                mesh.SetVertices(job.vertices.GetSubArray(vertexIndex, 4));
                // The indices are local 0 to 3 for every quad, so each slice is valid on its own
                // four-vertex mesh.
                mesh.SetIndices(job.indices.GetSubArray(index * 6, 6), MeshTopology.Triangles, 0);
                mesh.SetNormals(job.normals.GetSubArray(vertexIndex, 4));
                mesh.SetUVs(0, job.uvs.GetSubArray(vertexIndex, 4));
                mesh.RecalculateBounds();
                // Passing true makes the mesh no longer readable and frees its CPU-side copy after
                // upload.
                mesh.UploadMeshData(true);
                return mesh;
            }).ToArray();
            
            // The meshes already hold copies of their data, so the TempJob arrays can be freed
            // here.
            job.input.Dispose();
            job.vertices.Dispose();
            job.indices.Dispose();
            job.normals.Dispose();
            job.uvs.Dispose();
            
            return result;
        }
        
        private struct SpriteMeshGeneratorJob : IJob
        {
            [ReadOnly] public NativeArray<int4> input;
            [ReadOnly] public int2 textureSize;
            [ReadOnly] public float pixelsPerUnit;
            
            [WriteOnly] public NativeArray<float3> vertices;
            [WriteOnly] public NativeArray<int> indices;
            [WriteOnly] public NativeArray<float3> normals;
            [WriteOnly] public NativeArray<float3> uvs;

            public void Execute()
            {
                // This is needed to create a border in our spritesheet, even if we specify zero borders in the mesh creation
                // there are bleeding issues around the edges, so a border is required, 0.05px wide at least in atlas space
                var atlasBorder = .05F * (1 / new float2(textureSize.x, textureSize.y));
                
                var vertexIndex = 0;
                var indexIndex = 0;
                for (var i = 0; i < input.Length; i++)
                {
                    var uv = input[i];
                    // In each rectangle, x is the left edge, y is the distance from the top down
                    // to the bottom edge, z is the width and w is the height, all in pixels.
                    var meshLeftU = uv.x / (float) textureSize.x;
                    var meshWidthU = uv.z / (float) textureSize.x;
                    var meshHeightUv = uv.w / (float) textureSize.y;
                    // Flips y into bottom-up V: with texture height 256 and uv.y 64 the bottom V
                    // is 0.75, and the top is 0.75 plus the height over 256.
                    var meshBottomV = 1.0f - uv.y / (float) textureSize.y;

                    var t1 = new float3(meshLeftU + atlasBorder.x, meshBottomV + atlasBorder.y, 0);
                    var t2 = new float3(meshLeftU + atlasBorder.x, meshBottomV + meshHeightUv - atlasBorder.y, 0);
                    var t3 = new float3(meshLeftU + meshWidthU - atlasBorder.x, meshBottomV + meshHeightUv - atlasBorder.y, 0);
                    var t4 = new float3(meshLeftU + meshWidthU - atlasBorder.x, meshBottomV + atlasBorder.y, 0);

                    // The quad is bottom-centred: a 32 by 64 pixel frame at 16 pixels per unit
                    // spans x from -1 to 1 and y from 0 to 4.
                    var meshHalfWidth = uv.z / pixelsPerUnit / 2f;
                    var meshHeight = uv.w / pixelsPerUnit;
                    
                    var v1 = new float3(-meshHalfWidth, 0, 0);
                    var v2 = new float3(-meshHalfWidth, meshHeight, 0);
                    var v3 = new float3(meshHalfWidth, meshHeight, 0);
                    var v4 = new float3(meshHalfWidth, 0, 0);

                    // Set the Z UV to depth using the vertex height
                    var max = 1; // Make this higher to increase depth in the z axis
                    // max is 1, so the third UV component equals the vertex height in units: 0 on
                    // the bottom edge and meshHeight on the top.
                    t1.z = (v1.y / max);
                    t2.z = (v2.y / max);
                    t3.z = (v3.y / max);
                    t4.z = (v4.y / max);
                    
                    vertices[vertexIndex] = v1;
                    vertices[vertexIndex + 1] = v2;
                    vertices[vertexIndex + 2] = v3;
                    vertices[vertexIndex + 3] = v4;
                    uvs[vertexIndex] = t1;
                    uvs[vertexIndex + 1] = t2;
                    uvs[vertexIndex + 2] = t3;
                    uvs[vertexIndex + 3] = t4;
                    // All four normals point along -Z.
                    normals[vertexIndex] = new float3(0, 0, -1);
                    normals[vertexIndex + 1] = new float3(0, 0, -1);
                    normals[vertexIndex + 2] = new float3(0, 0, -1);
                    normals[vertexIndex + 3] = new float3(0, 0, -1);
                    // The triangles are (0,1,2) and (0,2,3): bottom-left, top-left, top-right,
                    // then bottom-left, top-right, bottom-right. Both wind clockwise when seen
                    // from -Z.
                    indices[indexIndex] = 0;
                    indices[indexIndex + 1] = 1;
                    indices[indexIndex + 2] = 2;
                    indices[indexIndex + 3] = 0;
                    indices[indexIndex + 4] = 2;
                    indices[indexIndex + 5] = 3;

                    // Moves on by one quad's stride so the next rectangle writes after this one.
                    vertexIndex += 4;
                    indexIndex += 6;
                }
            }
        }

    }
}
