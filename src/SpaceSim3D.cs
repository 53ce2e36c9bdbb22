/*
 * Provides 3D vector math, a celestial body record that builds its own coloured icosphere mesh,
 * and astrophysics helpers for star colour, Earth similarity and Keplerian orbit positions.
 * GenerateMesh reads Seed, MassKg, SurfaceTempK, SurfacePressureBar, RenderRadius, IsStar and the
 * two colours, so those fields need their values before it is called. For orbits, SolveKepler
 * turns a mean anomaly into an eccentric anomaly, which GetOrbitalPosition then places in the Y-up
 * scene with the star at the origin.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace SpaceSim3D
{
    /// <summary>
    /// Value type, so the operators and methods all return new vectors and leave the operands
    /// untouched.
    /// </summary>
    public struct Vec3
    {
        public double X;
        public double Y;
        public double Z;

        public Vec3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vec3 operator +(Vec3 a, Vec3 b)
        {
            return new Vec3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vec3 operator -(Vec3 a, Vec3 b)
        {
            return new Vec3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vec3 operator *(Vec3 v, double s)
        {
            return new Vec3(v.X * s, v.Y * s, v.Z * s);
        }

        public static Vec3 operator /(Vec3 v, double s)
        {
            return new Vec3(v.X / s, v.Y / s, v.Z / s);
        }

        public double LengthSq()
        {
            return X * X + Y * Y + Z * Z;
        }

        public double Length()
        {
            return Math.Sqrt(LengthSq());
        }

        public Vec3 Normalize()
        {
            double len = Length();
            // A zero-length vector is returned as it is, which avoids dividing by zero.
            return len > 0 ? this / len : this;
        }

        public static double Dot(Vec3 a, Vec3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static Vec3 Cross(Vec3 a, Vec3 b)
        {
            return new Vec3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        // Rodrigues' rotation of v about a unit axis, right-handed
        public static Vec3 RotateAxisAngle(Vec3 v, Vec3 axis, double angle)
        {
            double cos = Math.Cos(angle);
            // Example: rotating (1,0,0) about (0,1,0) by pi/2 gives cos 0 and sin 1, Cross gives
            // (0,0,-1) and the dot term is 0, so the result is (0,0,-1).
            return v * cos + Cross(axis, v) * Math.Sin(angle) + axis * (Dot(axis, v) * (1.0 - cos));
        }
    }

    public struct StarDust
    {
        public Vec3 Pos;
        public int Brightness;
        public Color Tint;
    }

    /// <summary>
    /// One triangle of a body's mesh in body-local coordinates, already scaled by RenderRadius,
    /// with an outward unit normal.
    /// </summary>
    public struct TriangleMesh
    {
        public Vec3 V0;
        public Vec3 V1;
        public Vec3 V2;
        public Vec3 Normal;
        public Color BaseColor;
        public bool IsOcean;
    }

    /// <summary>
    /// Physical, orbital and display data for a star or planet; the mesh is derived from these
    /// fields and not kept in sync with them automatically.
    /// </summary>
    public class CelestialBody
    {
        public string Name;
        public string PlanetClass;
        public bool IsStar;
        public int Seed;
        public double MassKg;
        public double RadiusM;
        public double RenderRadius;
        public double Density;
        public double SurfaceGravity;
        public double EscapeVelocity;
        public double Albedo;
        public double GreenhouseTau;
        public double EquilibriumTempK;
        public double SurfaceTempK;
        public double SurfacePressureBar;
        public double ScaleHeightKm;
        public double MagneticFieldMicroT;
        public double HillRadiusRender;
        public double RocheLimitRender;
        public double ESI;
        public double LifeProbability;
        public string BiosphereStatus;
        public bool Scanned;

        // Keplerian elements (render units, radians, seconds)
        public double SemiMajorAxisRender;
        public double Eccentricity;
        public double Inclination;
        public double LAN;
        public double ArgPeriapsis;
        public double MeanAnomaly0;
        public double OrbitalPeriod;

        public double AxialTilt;
        public double RotationSpeed;
        public double RotationAngle;
        public Vec3 Position;
        public Vec3 Velocity;

        public Color PrimaryColor;
        public Color SecondaryColor;
        public Color AtmosphereColor;

        public Dictionary<string, double> Resources = new Dictionary<string, double>();
        public List<TriangleMesh> Mesh = new List<TriangleMesh>();

        // Icosphere of RenderRadius around the body's own origin, coloured by Seed
        public void GenerateMesh(int subdivisions)
        {
            // t is the golden ratio; the twelve points are the cyclic permutations of (±1, ±t, 0),
            // the corners of a regular icosahedron.
            double t = (1.0 + Math.Sqrt(5.0)) / 2.0;
            Vec3[] v = {
                new Vec3(-1, t, 0), new Vec3(1, t, 0), new Vec3(-1, -t, 0), new Vec3(1, -t, 0),
                new Vec3(0, -1, t), new Vec3(0, 1, t), new Vec3(0, -1, -t), new Vec3(0, 1, -t),
                new Vec3(t, 0, -1), new Vec3(t, 0, 1), new Vec3(-t, 0, -1), new Vec3(-t, 0, 1)
            };
            // Sixty indices read in threes, giving the icosahedron's twenty faces.
            int[] faces = {
                0, 11, 5, 0, 5, 1, 0, 1, 7, 0, 7, 10, 0, 10, 11, 1, 5, 9, 5, 11, 4, 11, 10, 2, 10, 7, 6, 7, 1, 8,
                3, 9, 4, 3, 4, 2, 3, 2, 6, 3, 6, 8, 3, 8, 9, 4, 9, 5, 2, 4, 11, 6, 2, 10, 8, 6, 7, 9, 8, 1
            };
            List<Vec3[]> tris = new List<Vec3[]>();
            for(int i = 0; i < faces.Length; i += 3)
            {
                tris.Add(new Vec3[] { v[faces[i]].Normalize(), v[faces[i + 1]].Normalize(), v[faces[i + 2]].Normalize() });
            }
            // Each level splits every triangle into four at its edge midpoints, pushed back onto
            // the unit sphere; n levels give 20·4^n triangles, so 3 levels give 1280.
            for(int level = 0; level < subdivisions; level++)
            {
                List<Vec3[]> split = new List<Vec3[]>(tris.Count * 4);
                foreach(Vec3[] tri in tris)
                {
                    Vec3 ab = (tri[0] + tri[1]).Normalize();
                    Vec3 bc = (tri[1] + tri[2]).Normalize();
                    Vec3 ca = (tri[2] + tri[0]).Normalize();
                    split.Add(new Vec3[] { tri[0], ab, ca });
                    split.Add(new Vec3[] { tri[1], bc, ab });
                    split.Add(new Vec3[] { tri[2], ca, bc });
                    split.Add(new Vec3[] { ab, bc, ca });
                }
                tris = split;
            }

            // Seeded surface relief: a few plane waves over the unit sphere
            Random rnd = new Random(Seed);
            // All wave parameters are drawn before any per-triangle jitter, so the same Seed
            // always yields the same waves whatever the subdivision count.
            Vec3[] waveDirs = new Vec3[6];
            double[] waveFreqs = new double[6];
            double[] wavePhases = new double[6];
            for(int k = 0; k < waveDirs.Length; k++)
            {
                waveDirs[k] = new Vec3(rnd.NextDouble() - 0.5, rnd.NextDouble() - 0.5, rnd.NextDouble() - 0.5).Normalize();
                waveFreqs[k] = 2.0 + rnd.NextDouble() * 5.0;
                wavePhases[k] = rnd.NextDouble() * Math.PI * 2.0;
            }
            // 5.9722e24 kg is one Earth mass, so bodies above ten Earth masses are treated as gas
            // giants.
            bool isGasGiant = MassKg / 5.9722e24 > 10.0;
            // Liquid water: between freezing and boiling, under more than water's triple-point pressure
            bool hasOcean = !isGasGiant && SurfaceTempK > 273.0 && SurfaceTempK < 373.0 && SurfacePressureBar > 0.006;

            Mesh.Clear();
            foreach(Vec3[] tri in tris)
            {
                Vec3 centre = (tri[0] + tri[1] + tri[2]).Normalize();
                double relief = 0;
                for(int k = 0; k < waveDirs.Length; k++)
                {
                    // Six sines averaged, so relief stays within -1 to 1.
                    relief += Math.Sin(Vec3.Dot(centre, waveDirs[k]) * waveFreqs[k] + wavePhases[k]) / waveDirs.Length;
                }
                // One draw per triangle in list order, so the colours depend on both Seed and
                // subdivision count.
                double jitter = rnd.NextDouble();

                TriangleMesh m = new TriangleMesh();
                m.V0 = tri[0] * RenderRadius;
                m.V1 = tri[1] * RenderRadius;
                m.V2 = tri[2] * RenderRadius;
                // If the cross product points into the sphere, V1 and V2 are swapped so the
                // winding and the normal both face outward.
                m.Normal = Vec3.Cross(m.V1 - m.V0, m.V2 - m.V0).Normalize();
                if(Vec3.Dot(m.Normal, centre) < 0)
                {
                    Vec3 swap = m.V1;
                    m.V1 = m.V2;
                    m.V2 = swap;
                    m.Normal = m.Normal * -1.0;
                }

                // Colouring takes the first match among star, gas giant, ocean and land.
                if(IsStar)
                {
                    m.BaseColor = Mix(PrimaryColor, SecondaryColor, 0.25 * jitter);
                }
                else if(isGasGiant)
                {
                    double band = Math.Sin(centre.Y * waveFreqs[0] * 2.0 + wavePhases[0] + relief);
                    // band runs from -1 to 1, so the mix factor spans 0.05 to 0.95 plus up to 0.05
                    // of jitter, giving latitude stripes bent by relief.
                    m.BaseColor = Mix(PrimaryColor, SecondaryColor, 0.5 + 0.45 * band + 0.05 * jitter);
                }
                else if(hasOcean && relief < 0)
                {
                    m.IsOcean = true;
                    // Only negative relief reaches here: relief -0.1 gives t = 0.8, and relief at
                    // or below -0.5 clamps to 0, the deepest blue.
                    m.BaseColor = Mix(Color.FromArgb(20, 60, 150), Color.FromArgb(40, 110, 190), 1.0 + relief * 2.0);
                }
                else
                {
                    // Example: relief 0.5 with jitter 0.5 gives t = 0.7, towards SecondaryColor.
                    m.BaseColor = Mix(PrimaryColor, SecondaryColor, 0.5 + 0.4 * relief + 0.1 * (jitter - 0.5));
                }
                Mesh.Add(m);
            }
        }

        private static Color Mix(Color a, Color b, double t)
        {
            // Clamping keeps each channel between its two endpoints, so FromArgb never gets a
            // value outside 0 to 255.
            t = Math.Max(0.0, Math.Min(1.0, t));
            return Color.FromArgb((int)(a.R + (b.R - a.R) * t), (int)(a.G + (b.G - a.G) * t), (int)(a.B + (b.B - a.B) * t));
        }
    }

    public static class Astrophysics
    {
        // Colour of a black body, from Planck's law at red, green and blue wavelengths, white at 6500 K
        public static Color BlackbodyToColor(double tempK)
        {
            // Each channel is divided by its value at 6500 K, so 6500 K comes out as pure white;
            // 0.61, 0.55 and 0.465 are the wavelengths in microns.
            double r = Planck(0.61, tempK) / Planck(0.61, 6500.0);
            double g = Planck(0.55, tempK) / Planck(0.55, 6500.0);
            double b = Planck(0.465, tempK) / Planck(0.465, 6500.0);
            double max = Math.Max(r, Math.Max(g, b));
            // Scaling by the largest channel keeps only the hue: the brightest channel is always
            // 255, blue for hot stars and red for cool ones.
            return Color.FromArgb((int)(255.0 * r / max), (int)(255.0 * g / max), (int)(255.0 * b / max));
        }

        private static double Planck(double wavelengthMicron, double tempK)
        {
            // 14387.77 um*K = hc/k
            return 1.0 / (Math.Pow(wavelengthMicron, 5) * (Math.Exp(14387.77 / (wavelengthMicron * tempK)) - 1.0));
        }

        // Earth Similarity Index; every argument but the temperature in Earth units
        public static double CalcEarthSimilarityIndex(double radiusEarths, double densityEarths, double escapeVelocityEarths, double surfaceTempK)
        {
            // A body with Earth's values in every argument scores exactly 1; each mismatch pulls
            // the product towards 0.
            return Similarity(radiusEarths, 1.0, 0.57) * Similarity(densityEarths, 1.0, 1.07)
                * Similarity(escapeVelocityEarths, 1.0, 0.70) * Similarity(surfaceTempK, 288.0, 5.58);
        }

        private static double Similarity(double x, double earth, double weight)
        {
            // The exponent divides the weight by the four terms. Example: radius 2 Earths gives 1
            // − 1/3 = 0.667, raised to 0.1425, about 0.944.
            return Math.Pow(1.0 - Math.Abs(x - earth) / (x + earth), weight / 4.0);
        }

        // Eccentric anomaly E from mean anomaly M: E - e*sin(E) = M, by Newton's method
        public static double SolveKepler(double meanAnomaly, double e)
        {
            // For high eccentricity, starting at pi avoids the slow or erratic convergence that
            // starting at M can show.
            double bigE = e > 0.8 ? Math.PI : meanAnomaly;
            for(int i = 0; i < 50; i++)
            {
                // Newton step f/f' with f' = 1 − e·cos E, which stays positive while e < 1.
                double step = (bigE - e * Math.Sin(bigE) - meanAnomaly) / (1.0 - e * Math.Cos(bigE));
                bigE -= step;
                // Stops once the step drops below 1e-12, or after 50 iterations otherwise.
                if(Math.Abs(step) < 1e-12) break;
            }
            return bigE;
        }

        // Position on the orbit for eccentric anomaly E, star at the origin, reference plane X-Z (Y up)
        public static Vec3 GetOrbitalPosition(double a, double e, double inclination, double LAN, double argPeriapsis, double E)
        {
            Vec3 up = new Vec3(0, 1, 0);
            // Perifocal frame: at E = 0 the body sits at periapsis, a(1 − e) along +X, and the
            // minor axis a√(1 − e²) lies along Z, negated so that increasing E moves the body in
            // the positive-angle direction of the Y rotations below.
            Vec3 p = new Vec3(a * (Math.Cos(E) - e), 0, -a * Math.Sqrt(1.0 - e * e) * Math.Sin(E));
            // Argument of periapsis about Y, then inclination about X (the line of nodes), then
            // LAN about Y; this order is the standard Keplerian rotation sequence, and changing it
            // moves the orbit.
            p = Vec3.RotateAxisAngle(p, up, argPeriapsis);
            p = Vec3.RotateAxisAngle(p, new Vec3(1, 0, 0), inclination);
            return Vec3.RotateAxisAngle(p, up, LAN);
        }
    }
}
