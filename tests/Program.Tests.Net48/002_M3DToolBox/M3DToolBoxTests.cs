/*
 * Round-trip and edge-case tests for the M3D and M4D toolbox. Each round-trip test builds a
 * descriptor, mostly through NewM3D, writes it with SaveToArray or SaveFile, reads it into a fresh
 * M3dDescr or M4dDescr and compares the parts, so a property lost in either direction fails here.
 * Other tests cover ChangeColor, loading a file of the other format or a broken one, writing a
 * large Huddle surface on a small stack, and writing two model containers one after the other on
 * the same writer. Files go into Folder from the TestFolder base.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using M3DToolBox.Abstract;
using M3DToolBox.Abstract._3DModel;
using M3DToolBox.Abstract.Enums;
using M3DToolBox.Abstract.LEO;
using M3DToolBox.Exceptions;
using M3DToolBox.Impl;
using M3DToolBox.Impl._3DModel;
using M3DToolBox.Impl.DataItem;
using M3DToolBox.Impl.LEO;
using M3DToolBox.Impl.MathTypes;
using M3DToolBox.Impl.Previews;
using M3DToolBox.Impl.RalneRen;
using M3DToolBox.Impl.Textures;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Program.Tests.Net48.M3DToolBox
{
    public class M3DToolBoxTests : TestFolder
    {
        /// <summary>
        /// Colours are only compared after SetBaseColor and back through ToUInt32, so these tests
        /// depend on those two agreeing, not on any channel order.
        /// </summary>
        private const uint Red = 0x0000FF;
        private const uint Blue = 0xFF0000;
        private const uint Green = 0x00FF00;

        [Fact]
        public void AnM3DWithModelLeosTextureAndPreviewLoadsBackEqual()
        {
            // The source picture is 300 by 150. The test expects the stored texture to come back
            // 256 wide and its preview 64 wide, so import is expected to resize the picture rather
            // than keep it as given.
            var picture = Path.Combine(Folder, "wood.png");
            using (var image = new Image<Rgba32>(300, 150))
                image.SaveAsPng(picture);
            var m3d = NewM3D("Downlight", new Vector3D(0.6, 0.3, 0.1), "LEO 1", "LEO 2");
            m3d.Transformation = new Transformation { Position = new Vector3D(1, 2, 3) };
            m3d.RotateParams = new UldDataItemRotateParams();
            // Only axis 2 is made rotatable; the check on loaded.RotateParams.IsRotatable expects
            // that one axis to be enough for the whole set.
            m3d.RotateParams.AxisParams[2] = new AxisData { IsRotatable = true, Min = -90, Max = 90, Step = 15, Default = 0 };
            var texture = new Texture(m3d);
            texture.ImportPicture(picture);
            // Called after ImportPicture with the same path; the loaded name is expected to be the
            // file name without its extension, "wood", and the texture id to be the only entry of
            // GetTextureIDs.
            texture.InitTextureIdAndName(picture);
            texture.Params.Spectrum.SpectrumData.Add(0.5);
            var texturePreview = new Preview(texture);
            texturePreview.ImportFile(picture);
            texture.Previews.Add(texturePreview);
            m3d.Textures.Add(texture);
            // These preview bytes are not an image and must come back byte for byte; the check
            // picks the preview by Size 32, so any other preview present after loading does not
            // break Single.
            m3d.Previews.Add(new Preview(m3d) { Size = 32, Picture = new byte[] { 1, 2, 3 } });

            var loaded = new M3dDescr();
            // Round trip through memory only: the fresh M3dDescr must take everything from the
            // bytes.
            loaded.LoadFile(m3d.SaveToArray());

            Assert.Equal("00020000", loaded.Attributes["Version"]);
            Assert.Equal(new[] { 0.6, 0.3, 0.1 }, Values(loaded.DataItem.Size));
            Assert.Equal(new[] { "LEO 1", "LEO 2" }, loaded.DataItem.Leos.Select(x => x.Name));
            AssertLeoEqual(m3d.DataItem.Leos[1], loaded.DataItem.Leos[1]);
            // A LEO's Parent is the descriptor it was built with, not the DataItem that lists it;
            // after loading it must be the new descriptor.
            Assert.Same(loaded, loaded.DataItem.Leos[0].Parent);
            Assert.Equal(new[] { 1.0, 2, 3 }, Values(loaded.Transformation.Position));
            Assert.True(loaded.RotateParams.IsRotatable);
            Assert.Equal(15, loaded.RotateParams.AxisParams[2].Step);
            Assert.Equal(GeometricFileType.Huddle, loaded.ModelContainer.Format);
            Assert.Equal(Red, loaded.ModelContainer.HuddleGeometry.Materials[0].BaseColor.ToUInt32());
            Assert.Equal(new[] { texture.Params.TextureId }, loaded.GetTextureIDs());
            var loadedTexture = loaded.Textures.Single();
            Assert.Equal("wood", loadedTexture.Params.Name);
            Assert.Equal(new[] { 0.5 }, loadedTexture.Params.Spectrum.SpectrumData);
            Assert.Equal(texture.Picture, loadedTexture.Picture);
            Assert.Equal(256, Image.Identify(loadedTexture.Picture).Width);
            Assert.Equal(64, Image.Identify(loadedTexture.Previews.Single().Picture).Width);
            Assert.Equal(new byte[] { 1, 2, 3 }, loaded.Previews.Single(x => x.Size == 32).Picture);
        }

        [Fact]
        public void AnM4DWithDataItemsLoadsBackEqual()
        {
            var m4d = new M4dDescr();
            m4d.DataItems.Add(NewM3D("Housing", new Vector3D(1, 1, 0.2), "LEO A"));
            m4d.DataItems.Add(NewM3D("Arm", new Vector3D(0.1, 0.5, 0.1)));
            m4d.Previews.Add(new Preview(m4d) { Picture = new byte[] { 9 } });
            var file = Path.Combine(Folder, "package.m4d");
            // Unlike the M3D test, this one goes through a file path, covering SaveFile and
            // LoadFile(string).
            m4d.SaveFile(file);

            var loaded = new M4dDescr();
            loaded.LoadFile(file);

            Assert.Equal(new[] { "Housing", "Arm" }, loaded.DataItems.Select(x => x.Name));
            // Each data item in the package must report the loaded package as its Parent.
            Assert.Same(loaded, loaded.DataItems[0].Parent);
            AssertLeoEqual(m4d.DataItems[0].DataItem.Leos[0], loaded.DataItems[0].DataItem.Leos.Single());
            Assert.Equal(new[] { 0.1, 0.5, 0.1 }, Values(loaded.DataItems[1].DataItem.Size));
            Assert.Equal(new byte[] { 9 }, loaded.Previews.Single().Picture);
        }

        [Fact]
        public void ChangeColorRecoloursTheMaterialsOfTheOldColour()
        {
            var m3d = NewM3D("Spot", new Vector3D(0.1, 0.1, 0.1));
            // The list is taken before ChangeColor and read after it, so the colours are expected
            // to change in place on the same material objects.
            var materials = m3d.ModelContainer.HuddleGeometry.Materials;

            // Only materials of the old colour change: NewM3D makes material 0 red and material 1
            // blue, so 0 turns green and 1 stays blue; the reload checks that the new colour is
            // saved too.
            m3d.ChangeColor(Red, Green);

            Assert.Equal(Green, materials[0].BaseColor.ToUInt32());
            Assert.Equal(71, materials[0].DiffReflexion);
            Assert.Equal(Blue, materials[1].BaseColor.ToUInt32());
            var loaded = new M3dDescr();
            loaded.LoadFile(m3d.SaveToArray());
            Assert.Equal(Green, loaded.ModelContainer.HuddleGeometry.Materials[0].BaseColor.ToUInt32());
        }

        [Fact]
        public void AForeignOrDamagedFileRaisesTheToolboxException()
        {
            var m4d = new M4dDescr();
            m4d.DataItems.Add(NewM3D("Housing", new Vector3D(1, 1, 1)));
            var m3dBytes = m4d.DataItems[0].SaveToArray();

            // Each loader gets the other format's bytes and must reject them with its own
            // exception type.
            Assert.Throws<InvalidM3DException>(() => new M3dDescr().LoadFile(m4d.SaveToArray()));
            Assert.Throws<InvalidM4DException>(() => new M4dDescr().LoadFile(m3dBytes));

            var file = Path.Combine(Folder, "damaged.m3d");
            // A compound file with nothing but a TransformationData stream, holding a complete
            // Transformation and then one stray byte; loading it must end in ParsingException, not
            // in the wrong-format exception.
            using (var cf = global::M3DToolBox.CompoundFile.CompoundFile.Create(file, OpenMcdf.Version.V3))
            {
                using (var stream = cf.RootStorage.CreateStream("TransformationData"))
                using (var writer = new BinaryWriter(stream.BaseStream))
                {
                    new Transformation().Write(writer);
                    writer.Write((byte)0);
                }
                cf.Save();
            }
            Assert.Throws<ParsingException>(() => new M3dDescr().LoadFile(file));
        }

        [Fact]
        public void AHuddleWithALargeSurfaceIsWrittenOnAOneMegabyteStack()
        {
            // 4 MB of surface data: past a 1 MB stack by far enough that Mono faults too.
            var huddle = new HuddleGeometry { VersionMajor = 1 };
            huddle.Points = new[] { new Vector3D(0, 0, 0), new Vector3D(1, 0, 0), new Vector3D(0, 1, 0) }.ToList();
            // Indices i % 3 cycle 0, 1, 2, so all million of them point at the three points.
            huddle.Surfaces.Add(new HuddleGeometrySurface { VertexIndices = Enumerable.Range(0, 1000000).Select(i => i % 3).ToList() });
            var container = new ModelDataContainer();
            Exception error = null;
            // A thread with a 1 MB stack. A stack overflow cannot be caught in .NET and ends the
            // whole run, so the test passes only if writing the surface needs far less stack.
            // Other exceptions are caught and handed back, because one thrown unhandled on this
            // thread would end the process rather than fail the test.
            var thread = new Thread(() =>
            {
                try { container.SetHuddleGeometry(huddle); }
                catch (Exception e) { error = e; }
            }, 1024 * 1024);

            thread.Start();
            // Join before the asserts, so error and container are read only after the thread has
            // finished.
            thread.Join();

            Assert.Null(error);
            Assert.Equal(1000000, container.HuddleGeometry.Surfaces.Single().VertexIndices.Count);
        }

        [Fact]
        public void ASatModelWrittenAfterAHuddleModelKeepsTheHuddleBytes()
        {
            var huddle = NewM3D("Housing", new Vector3D(1, 1, 1)).ModelContainer;
            var sat = new ModelDataContainer();
            // A short ASCII SAT model, set as a model file rather than as a Huddle geometry.
            sat.SetModelFile(Encoding.ASCII.GetBytes("400 0 1 0           \n@7 unknown 14 ACIS 4.0 NT\nEnd-of-ACIS-data\n"));
            var huddleBytes = Written(huddle);

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // Both containers go on one writer, and the stream must equal each of them written
                // alone; writing the SAT model after the Huddle one must not change or drop the
                // Huddle bytes.
                huddle.Write(writer);
                sat.Write(writer);

                Assert.Equal(huddleBytes.Concat(Written(sat)), stream.ToArray());
            }
        }

        /// <summary>
        /// Writes one container to a fresh stream and returns its bytes, the reference that each
        /// container's part of a shared stream is compared with.
        /// </summary>
        private static byte[] Written(IModelDataContainer container)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                container.Write(writer);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Builds a descriptor with one DataItem of the given size and one LEO per name (a circle
        /// of 0.2 x 0.1 x 0, rotated 45 about Z). It adds a Huddle model of a single triangle with
        /// two materials, red then blue; the tests rely on that order.
        /// </summary>
        private static M3dDescr NewM3D(string name, Vector3D size, params string[] leoNames)
        {
            var m3d = new M3dDescr { Name = name, DataItem = new DataItem { Size = size } };
            foreach (var leoName in leoNames)
            {
                // The descriptor is passed in as owner, which the Parent checks expect back after
                // loading.
                var leo = new LightEmittingObject(m3d) { Name = leoName, Shape2D = Shape2D.Circle, UseRotationInM3D = true };
                leo.Transformation.Size = new Vector3D(0.2, 0.1, 0);
                leo.Transformation.Rotation = new Vector3D(0, 0, 45);
                m3d.DataItem.Leos.Add(leo);
            }

            var huddle = new HuddleGeometry { VersionMajor = 1 };
            huddle.Points = new[] { new Vector3D(0, 0, 0), new Vector3D(1, 0, 0), new Vector3D(0, 1, 0) }.ToList();
            huddle.Normals.Add(new Vector3D(0, 0, 1));
            huddle.Surfaces.Add(new HuddleGeometrySurface { VertexIndices = { 0, 1, 2 } });
            foreach (var color in new[] { Red, Blue })
            {
                var material = new HuddleMaterial();
                material.SetBaseColor(color);
                huddle.Materials.Add(material);
            }
            var container = new ModelDataContainer();
            container.SetHuddleGeometry(huddle);
            m3d.ModelContainer = container;
            return m3d;
        }

        /// <summary>
        /// Compares the properties NewM3D sets, not references, since the loaded LEO is a new
        /// object.
        /// </summary>
        private static void AssertLeoEqual(ILightEmittingObject expected, ILightEmittingObject actual)
        {
            Assert.Equal(expected.Name, actual.Name);
            Assert.Equal(expected.Shape2D, actual.Shape2D);
            Assert.Equal(expected.UseRotationInM3D, actual.UseRotationInM3D);
            Assert.Equal(Values(expected.Transformation.Size), Values(actual.Transformation.Size));
            Assert.Equal(Values(expected.Transformation.Rotation), Values(actual.Transformation.Rotation));
        }

        /// <summary>
        /// Assert.Equal compares arrays element by element, so vectors are checked by value without
        /// relying on Vector3D's own equality.
        /// </summary>
        private static double[] Values(Vector3D vector) => new[] { vector.X, vector.Y, vector.Z };
    }
}
