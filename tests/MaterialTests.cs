/*
 * Checks that a Material component copies its fields into the native value returned by GetNative.
 * The checks cover the serialized friction, SetParameters, the surface defaults and the invalid
 * state after the object is destroyed.
 */
using UnityEngine;
using Xunit;

namespace PelvaLix.Tests
{
    public class MaterialTests : Scene
    {
        [Fact]
        public void MaterialMirrorsItsFieldsIntoItsNativeHandle()
        {
            var road = new GameObject("Road");
            // The object stays inactive while the private field is written, so the component sees
            // the value when it activates, as it would after scene loading.
            road.SetActive(false);
            var material = road.AddComponent<Material>();
            Serialize(material, "m_friction", 0.6f);
            road.SetActive(true);
            // This native value is read only once, yet it reflects the later SetParameters calls
            // below, so it refers to shared state and is not a snapshot.
            var native = material.GetNative();
            Assert.Equal(0.6f, native.friction);
            // Roll friction was not serialized, so it keeps its default of 0.07.
            Assert.Equal(0.07f, native.rollFriction);

            material.SetParameters(SurfaceType.Asphalt, 0.8f, 0.1f, -0.05f, 0.05f, 100, -0.02f, 0.01f, -20);
            Assert.Equal(0.8f, native.friction);
            Assert.Equal(0.1f, native.rollFriction);
            Assert.Equal(100, native.bumpScale);
            Assert.Equal(0.01f, native.bump2Max);

            // The defaults overwrite every value set above, including friction 0.8 → 1 and
            // bumpScale 100 → 200.
            material.SetSurfaceDefaultParameters();
            Assert.Equal(1, native.friction);
            Assert.Equal(0.07f, native.rollFriction);
            Assert.Equal(-0.025f, native.bumpMin);
            Assert.Equal(200, native.bumpScale);
            Assert.Equal(-40, native.bump2Scale);

            Object.Destroy(road);
            // Destruction takes effect at the end of a frame, so one step has to run before the
            // handle reports that it is invalid.
            Run(step);
            Assert.False(material.GetNative().isValid);
        }
    }
}
