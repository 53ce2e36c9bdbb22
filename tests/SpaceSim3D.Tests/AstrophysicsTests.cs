/*
 * Checks the astrophysics helpers and generated planet meshes against known numbers. Kepler
 * solutions are checked against Kepler's equation, orbital positions against periapsis, apoapsis
 * and node geometry, and the similarity index against Earth itself. Blackbody colours, mesh shape,
 * determinism and ocean placement are checked through bodies that the Planet helper builds and
 * meshes at level 2.
 */
using System;
using System.Drawing;
using System.Linq;
using Xunit;

namespace SpaceSim3D.Tests
{
    public class AstrophysicsTests
    {
        [Fact]
        public void KeplerSolutionSatisfiesKeplersEquation()
        {
            // Pairs of mean anomaly and eccentricity run from a circle, where the answer is the
            // mean anomaly itself, up to e = 0.97 with a small mean anomaly.
            double[,] cases = { { 0.5, 0.0 }, { 2.0, 0.3 }, { 5.5, 0.7 }, { 0.05, 0.97 } };
            for(int i = 0; i < cases.GetLength(0); i++)
            {
                double m = cases[i, 0];
                double e = cases[i, 1];
                double bigE = Astrophysics.SolveKepler(m, e);
                // Substituting the result back into Kepler's equation must return the mean anomaly
                // to nine decimals, so the test does not depend on how the solver iterates.
                Assert.Equal(m, bigE - e * Math.Sin(bigE), 9);
            }
        }

        [Fact]
        public void OrbitalPositionReachesPeriapsisAndApoapsisInTheReferencePlane()
        {
            // With inclination 0 and a = 1000, e = 0.2, angle 0 lies at a(1 − e) = 800 and angle π
            // at a(1 + e) = 1200, both in the Y = 0 plane.
            Vec3 periapsis = Astrophysics.GetOrbitalPosition(1000, 0.2, 0, 1.1, 0.7, 0);
            Vec3 apoapsis = Astrophysics.GetOrbitalPosition(1000, 0.2, 0, 1.1, 0.7, Math.PI);
            Assert.Equal(800, periapsis.Length(), 6);
            Assert.Equal(1200, apoapsis.Length(), 6);
            Assert.Equal(0, periapsis.Y, 9);
            Assert.Equal(0, apoapsis.Y, 9);
        }

        [Fact]
        public void OrbitTurnsRightHandedAboutUpAndRisesThroughItsAscendingNode()
        {
            // A circular orbit with the body at its node at angle 1.0: turning +X right-handed
            // about +Y gives 1000 × (cos 1, 0, −sin 1), about (540.3, 0, −841.5).
            Vec3 node = Astrophysics.GetOrbitalPosition(1000, 0, 0.5, 1.0, 0, 0);
            Assert.Equal(1000 * Math.Cos(1.0), node.X, 6);
            Assert.Equal(-1000 * Math.Sin(1.0), node.Z, 6);
            Assert.True(Astrophysics.GetOrbitalPosition(1000, 0, 0.5, 1.0, 0, 0.1).Y > 0);
            Vec3 periapsis = Astrophysics.GetOrbitalPosition(1000, 0, 0.5, 1.0, 0.3, 0);
            Vec3 along = Astrophysics.GetOrbitalPosition(1000, 0, 0.5, 1.0, 0, 0.3);
            // On a circle, turning periapsis by 0.3 and advancing the body by 0.3 reach the same
            // point.
            Assert.Equal(0, (periapsis - along).Length(), 6);
        }

        [Fact]
        public void EarthSimilarityIsOneForEarthAndLowerForAnotherBody()
        {
            Assert.Equal(1.0, Astrophysics.CalcEarthSimilarityIndex(1, 1, 1, 288), 12);
            Assert.True(Astrophysics.CalcEarthSimilarityIndex(0.53, 0.71, 0.45, 210) < 0.8);
        }

        [Fact]
        public void HotterBlackbodyIsBluer()
        {
            Color cool = Astrophysics.BlackbodyToColor(3000);
            Color hot = Astrophysics.BlackbodyToColor(12000);
            Assert.True(cool.R > cool.B);
            Assert.True(hot.B > hot.R);
        }

        /// <summary>
        /// Mass is given in Earth masses and converted to kilograms.
        /// </summary>
        private static CelestialBody Planet(int seed, double earthMasses, double surfaceTempK, double pressureBar)
        {
            CelestialBody body = new CelestialBody {
                Seed = seed,
                MassKg = earthMasses * 5.9722e24,
                RenderRadius = 30,
                SurfaceTempK = surfaceTempK,
                SurfacePressureBar = pressureBar,
                PrimaryColor = Color.FromArgb(165, 135, 95),
                SecondaryColor = Color.FromArgb(115, 95, 75)
            };
            body.GenerateMesh(2);
            return body;
        }

        [Fact]
        public void MeshIsASphereOfRenderRadiusWithOutwardNormals()
        {
            CelestialBody body = Planet(7, 1, 290, 1);
            // Twenty starting faces, each split into four per level, give 20 × 4 × 4 = 320
            // triangles at level 2.
            Assert.Equal(20 * 4 * 4, body.Mesh.Count);
            foreach(TriangleMesh tri in body.Mesh)
            {
                foreach(Vec3 v in new Vec3[] { tri.V0, tri.V1, tri.V2 })
                {
                    Assert.Equal(body.RenderRadius, v.Length(), 9);
                }
                Assert.Equal(1.0, tri.Normal.Length(), 9);
                // The vertex sum is three times the centroid, so a positive dot product means the
                // normal points away from the centre.
                Assert.True(Vec3.Dot(tri.Normal, tri.V0 + tri.V1 + tri.V2) > 0);
            }
        }

        [Fact]
        public void SameSeedDrawsTheSameBody()
        {
            CelestialBody first = Planet(42, 1, 290, 1);
            CelestialBody second = Planet(42, 1, 290, 1);
            Assert.Equal(first.Mesh.Select(t => t.BaseColor), second.Mesh.Select(t => t.BaseColor));
        }

        [Fact]
        public void OnlyWhereLiquidWaterCanStandIsThereOcean()
        {
            // Of these five bodies, only the one at 290 K, 1 bar and one Earth mass has ocean; 450
            // K, 200 K, 0 bar or 95 Earth masses each removes it.
            Assert.Contains(Planet(7, 1, 290, 1).Mesh, t => t.IsOcean);
            Assert.DoesNotContain(Planet(7, 1, 450, 1).Mesh, t => t.IsOcean);
            Assert.DoesNotContain(Planet(7, 1, 200, 1).Mesh, t => t.IsOcean);
            Assert.DoesNotContain(Planet(7, 1, 290, 0).Mesh, t => t.IsOcean);
            Assert.DoesNotContain(Planet(7, 95, 290, 1).Mesh, t => t.IsOcean);
        }
    }
}
