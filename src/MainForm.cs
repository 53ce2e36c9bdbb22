/*
 * Runs an interactive space-flight simulation in a Windows Forms window. It builds a star system
 * and a fixed starfield, then a 16 ms timer moves planets along their orbits, integrates the
 * ship's motion under thrust and gravity, and requests a repaint. Keyboard handlers keep a set of
 * held keys that the ship physics reads each tick, and they also run one-shot actions (time warp,
 * scan, mining, refuelling, new system) that change the shared ship, cargo and body state and set
 * the status line. OnPaint projects the starfield, orbit paths and per-body triangle meshes
 * through the ship's camera basis, back to front, and then overlays the HUD. The orbit update
 * picks the body nearest the ship, and that is the body that scanning, mining and the HUD's right
 * pane act on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;

namespace SpaceSim3D {
    /// <summary>
    /// The form owns all simulation state; the WinForms timer raises Tick on the UI thread, so
    /// OnTick, the key handlers and OnPaint never run at the same time.
    /// </summary>
    public class MainForm : Form {
        private Timer gameTimer;
        private DateTime lastTick;
        
        /// <summary>
        /// Holds the keys currently pressed. OnKeyDown adds to it and OnKeyUp removes from it, and
        /// UpdateShipPhysics polls it every tick, so held keys give continuous thrust and turning.
        /// </summary>
        private HashSet<Keys> keysDown = new HashSet<Keys>();
        
        private List<CelestialBody> bodies = new List<CelestialBody>();
        private List<StarDust> stars = new List<StarDust>();
        
        private Vec3 shipPos = new Vec3(0, 120, -950);
        private Vec3 shipVel = new Vec3(14, 0, 0);
        /// <summary>
        /// Forward and up form the ship's orientation and also the camera basis in OnPaint;
        /// UpdateShipPhysics re-orthogonalises them every tick.
        /// </summary>
        private Vec3 shipForward = new Vec3(0, -0.1, 1).Normalize();
        private Vec3 shipUp = new Vec3(0, 1, 0);
        private double shipMass = 45000;
        /// <summary>
        /// Fuel is spent only by thrust, is refilled by RefuelFromCargo, and is kept within 0 and
        /// maxFuel.
        /// </summary>
        private double fuel = 1000.0;
        private double maxFuel = 1000.0;
        /// <summary>
        /// Multiplies only the step used for planetary motion; the ship always integrates with the
        /// real elapsed time.
        /// </summary>
        private double timeWarp = 1.0;
        
        private CelestialBody star;
        /// <summary>
        /// Set to null and then recomputed on every tick by UpdateCelestialMechanics; it stays null
        /// until the first tick runs.
        /// </summary>
        private CelestialBody nearestBody;
        private double simTime = 0;
        private int discoveries = 0;
        /// <summary>
        /// Keyed by the same resource names that GenerateStarSystem writes into each body's
        /// Resources, so mining can add to cargo[r] directly.
        /// </summary>
        private Dictionary<string, double> cargo = new Dictionary<string, double>();
        private string statusMessage = "Системы активны. Подлетите к планете, нажмите [E] для сканирования и [R] для добычи.";
        
        public MainForm() {
            Text = "Astrophysics 3D Space Explorer (C# 5.0 Pure Math Engine)";
            ClientSize = new Size(1280, 800);
            // Double buffering stops the per-frame full redraw from flickering.
            DoubleBuffered = true;
            BackColor = Color.Black;
            KeyPreview = true;
            
            // Every resource key used in a body's Resources must be seeded here, or the cargo[r]
            // lookup in PerformMining throws KeyNotFoundException.
            cargo["Гелий-3"] = 0; cargo["Дейтерий"] = 0; cargo["Титановая руда"] = 0; cargo["Редкоземельные элементы"] = 0; cargo["Биополимеры (Жизнь)"] = 0;
            
            // A fixed seed gives the same starting system on every launch; only the [G] key later
            // swaps in a time-based seed.
            GenerateStarSystem(20261118);
            GenerateStarfield(600);
            
            KeyDown += OnKeyDown;
            KeyUp += OnKeyUp;
            
            // lastTick is set just before the timer starts so that the first tick measures a small
            // interval (which is clamped anyway).
            lastTick = DateTime.Now;
            gameTimer = new Timer();
            // 16 ms asks for roughly 60 ticks per second; the real spacing varies, which is why
            // OnTick measures elapsed time itself.
            gameTimer.Interval = 16;
            gameTimer.Tick += OnTick;
            gameTimer.Start();
        }
        
        /// <summary>
        /// Places count background stars on a sphere of radius 25000 around the origin. A fixed
        /// seed makes the sky identical on every run and across hyperjumps.
        /// </summary>
        private void GenerateStarfield(int count) {
            Random rnd = new Random(998877);
            for(int i=0; i<count; i++) {
                double theta = rnd.NextDouble() * 2.0 * Math.PI;
                // Taking phi as acos(2u-1) instead of a uniform angle spreads the points evenly
                // over the sphere rather than bunching them at the poles.
                double phi = Math.Acos(2.0 * rnd.NextDouble() - 1.0);
                double r = 25000;
                Vec3 p = new Vec3(
                    r * Math.Sin(phi) * Math.Cos(theta),
                    r * Math.Cos(phi),
                    r * Math.Sin(phi) * Math.Sin(theta)
                );
                // bright sets the alpha and, for plain stars, the grey level too. About 20% of
                // stars get a bluish tint, about 16% (20% of the rest) a warm tint, and the rest
                // are grey. The second NextDouble is drawn only when the first test fails.
                int bright = rnd.Next(90, 255);
                // Star color tints (Blue, Yellow, White)
                Color tint = rnd.NextDouble() < 0.2 ? Color.FromArgb(bright, 200, 220, 255) : (rnd.NextDouble() < 0.2 ? Color.FromArgb(bright, 255, 220, 190) : Color.FromArgb(bright, bright, bright, bright));
                // StarDust positions are offsets; OnPaint adds them to the camera position so the
                // stars stay at an effectively infinite distance and only turn with the view.
                stars.Add(new StarDust { Pos = p, Brightness = bright, Tint = tint });
            }
        }
        
        /// <summary>
        /// Rebuilds bodies with the star at index 0 and six planets after it. All randomness comes
        /// from one Random seeded with seed, so a seed always reproduces the same system, while
        /// adding, removing or reordering rng calls changes every system built from a given seed.
        /// </summary>
        private void GenerateStarSystem(int seed) {
            // Clearing first lets [G] rebuild the system in place without leaving old planets in
            // the list.
            bodies.Clear();
            Random rng = new Random(seed);
            
            // Star parameters: Sun-like G-type star
            double mStar = 1.08; // Solar Masses
            // Radius and luminosity follow main-sequence power laws of the mass: with mStar=1.08,
            // rStar ≈ 1.0635 and lStar ≈ 1.309.
            double rStar = Math.Pow(mStar, 0.8); // Solar Radii
            double lStar = Math.Pow(mStar, 3.5); // Solar Luminosities
            // The effective temperature scales the solar 5778 K by (L/R²)^0.25: 1.309/1.131 ≈
            // 1.157, and its fourth root ≈ 1.037, which gives about 5993 K.
            double teff = 5778.0 * Math.Pow(lStar / (rStar * rStar), 0.25);
            
            star = new CelestialBody {
                Name = "Звезда Гелиос-Prime (G1V)",
                PlanetClass = "Звезда главной последовательности",
                IsStar = true,
                Seed = seed,
                MassKg = mStar * 1.98847e30,
                RadiusM = rStar * 6.9634e8,
                RenderRadius = 110.0,
                SurfaceTempK = teff,
                PrimaryColor = Astrophysics.BlackbodyToColor(teff),
                SecondaryColor = Color.White,
                AtmosphereColor = Color.FromArgb(140, 255, 210, 110),
                Position = new Vec3(0, 0, 0),
                RotationSpeed = 0.08,
                Scanned = true,
                BiosphereStatus = "Термоядерная плазма"
            };
            star.GenerateMesh(2);
            // The star is added first; UpdateCelestialMechanics skips orbital motion for it
            // because IsStar is true, so it stays at the origin.
            bodies.Add(star);
            
            // Generate planets with Keplerian parameters
            string[] names = { "Вулкан-I", "Аврора-II", "Терра-Нова III", "Арес-IV", "Кронос-V", "Энцелад-VI" };
            // The arrays below are parallel and indexed by i, so each one must stay the same
            // length as names.
            double[] aus = { 0.42, 0.76, 1.08, 1.62, 3.4, 5.8 }; // in Astronomical Units
            double[] masses = { 0.35, 0.88, 1.12, 0.45, 95.0, 14.5 }; // Earth Masses
            double[] radii = { 0.68, 0.96, 1.04, 0.74, 9.1, 3.9 }; // Earth Radii
            double[] albedos = { 0.12, 0.65, 0.31, 0.22, 0.52, 0.48 };
            double[] taus = { 0.02, 2.8, 0.82, 0.15, 1.9, 1.1 };
            Color[] primaryColors = { Color.FromArgb(130, 95, 80), Color.FromArgb(215, 185, 130), Color.FromArgb(165, 135, 95), Color.FromArgb(185, 85, 55), Color.FromArgb(210, 180, 140), Color.FromArgb(130, 175, 225) };
            Color[] secondaryColors = { Color.FromArgb(75, 65, 65), Color.FromArgb(235, 215, 165), Color.FromArgb(115, 95, 75), Color.FromArgb(120, 55, 40), Color.FromArgb(165, 125, 90), Color.FromArgb(190, 220, 245) };
            Color[] atmos = { Color.FromArgb(0, 0, 0, 0), Color.FromArgb(110, 245, 210, 140), Color.FromArgb(125, 90, 165, 255), Color.FromArgb(70, 230, 120, 80), Color.FromArgb(115, 220, 190, 145), Color.FromArgb(115, 120, 190, 255) };
            
            // Luminosity in watts feeds the equilibrium-temperature formula inside the loop.
            double luminosityWatts = lStar * 3.828e26;
            
            // Converts each planet's Earth-relative inputs to SI, derives its physical properties,
            // and then sets its render-scale orbit and size separately from the SI values.
            for(int i=0; i<names.Length; i++) {
                double massKg = masses[i] * 5.9722e24;
                double radiusM = radii[i] * 6.371e6;
                double distM = aus[i] * 149597870700.0;
                double vol = (4.0 / 3.0) * Math.PI * Math.Pow(radiusM, 3);
                double density = massKg / vol;
                // Surface gravity g = G·M/R² and escape velocity sqrt(2GM/R) both use the SI mass
                // and radius.
                double grav = 6.67430e-11 * massKg / (radiusM * radiusM);
                double vEsc = Math.Sqrt(2.0 * 6.67430e-11 * massKg / radiusM);
                
                // Tequil = ((L(1-A)) / (16*pi*sigma*D^2))^0.25
                double tEq = Math.Pow(luminosityWatts * (1.0 - albedos[i]) / (16.0 * Math.PI * (5.670374419e-8) * distM * distM), 0.25);
                // The greenhouse factor (1 + 0.75τ)^0.25 raises the equilibrium temperature; for
                // τ=0.82 it is about 1.127.
                double tSurf = tEq * Math.Pow(1.0 + 0.75 * taus[i], 0.25);
                
                // The mass threshold makes indices 4 and 5 (95 and 14.5 Earth masses) gas giants,
                // which fixes their pressure, molar mass, ESI and magnetic field values below.
                bool isGasGiant = masses[i] > 10.0;
                // Only rocky planets draw from rng here, because the ternary evaluates just one
                // branch; this draw affects every later rng value.
                double surfPressureBar = isGasGiant ? 100.0 : (taus[i] * 1.2 + (rng.NextDouble() * 0.2));
                double molarMass = isGasGiant ? 0.0023 : 0.029; // H2/He vs N2/O2 atmosphere
                // Scale height H = R·T/(M·g) in km. For T=288 K, g=9.8 and M=0.029 it comes to
                // 8.314·288/0.284 ≈ 8425 m, or about 8.4 km.
                double scaleHeightKm = (8.314462618 * tSurf) / (molarMass * grav) / 1000.0;
                
                double ecc = 0.02 + rng.NextDouble() * 0.09;
                // Render-space orbits are evenly spaced and independent of the AU values: from 420
                // units for i=0 up to 2820 units for i=5.
                double semiMajorAxisRender = 420.0 + i * 480.0; // Render orbital distances
                // For a gas giant with radius 9.1 this gives 34+12.74 = 46.74 units; for a rocky
                // planet with radius 1.04 it gives 16+11.44 = 27.44 units.
                double renderRadius = isGasGiant ? 34.0 + radii[i] * 1.4 : 16.0 + radii[i] * 11.0;
                
                // Magnetospheres & Roche Zone
                double hillR = semiMajorAxisRender * (1.0 - ecc) * Math.Pow(massKg / (3.0 * star.MassKg), 1.0 / 3.0);
                // The Roche value scales the render radius by 2.44·(ρ/2500)^(1/3), and the Hill
                // radius above uses the periapsis distance a(1−e) in render units.
                double rocheR = renderRadius * 2.44 * Math.Pow(density / 2500.0, 1.0/3.0);
                // Gas giants get a fixed 420 µT. Rocky planets scale 35 µT by the square root of
                // density relative to Earth's 5514 kg/m³, reduced as eccentricity grows.
                double magnetT = isGasGiant ? 420.0 : 35.0 * Math.Pow(density / 5514.0, 0.5) * (1.2 - ecc);
                
                // Earth SI & Biology
                double esi = isGasGiant ? 0.12 : Astrophysics.CalcEarthSimilarityIndex(radii[i], density/5514.0, vEsc/11186.0, tSurf);
                // These defaults stand for any planet that matches neither branch below.
                double lifeProb = 0.0;
                string bioStatus = "Стерильная среда";
                
                // Life is considered only for rocky planets between 255 K and 345 K whose pressure
                // is above 0.15 bar.
                if (!isGasGiant && tSurf >= 255.0 && tSurf <= 345.0 && surfPressureBar > 0.15) {
                    // Maps ESI to a probability clamped to [0, 0.98]. ESI 0.9 gives (0.35)·2.2 =
                    // 0.77, a complex biosphere; ESI 0.55 or lower gives 0.
                    lifeProb = Math.Max(0, Math.Min(0.98, (esi - 0.55) * 2.2));
                    if (lifeProb > 0.65) bioStatus = "Сложная углеродная биосфера (Кислород/Хлорофилл)";
                    else if (lifeProb > 0.25) bioStatus = "Экстремофильные микробные маты";
                    else bioStatus = "Пребиотическая органика";
                } else if (i == 5) { // Enceladus-VI - special ice moon case
                    // Index 5 is a gas giant by the mass test, so it always fails the rocky
                    // condition above and reaches this branch with a fixed probability.
                    lifeProb = 0.34;
                    bioStatus = "Подледный океан: хемосинтезирующие организмы";
                }
                
                // Object initializer members are evaluated in written order, so the rng draws for
                // inclination, LAN, argument of periapsis, mean anomaly and axial tilt happen in
                // that order. The period 140·a^1.5 gives about 157 simulated seconds at 1.08 AU
                // and about 1955 at 5.8 AU.
                CelestialBody cb = new CelestialBody {
                    Name = names[i],
                    PlanetClass = isGasGiant ? "Газовый гигант" : (esi > 0.8 ? "Суперземля / Океанида" : "Каменистая планета"),
                    IsStar = false,
                    Seed = seed + (i + 1) * 97,
                    MassKg = massKg,
                    RadiusM = radiusM,
                    RenderRadius = renderRadius,
                    Density = density,
                    SurfaceGravity = grav,
                    EscapeVelocity = vEsc,
                    Albedo = albedos[i],
                    GreenhouseTau = taus[i],
                    EquilibriumTempK = tEq,
                    SurfaceTempK = tSurf,
                    SurfacePressureBar = surfPressureBar,
                    ScaleHeightKm = scaleHeightKm,
                    MagneticFieldMicroT = magnetT,
                    HillRadiusRender = hillR,
                    RocheLimitRender = rocheR,
                    ESI = esi,
                    LifeProbability = lifeProb,
                    BiosphereStatus = bioStatus,
                    SemiMajorAxisRender = semiMajorAxisRender,
                    Eccentricity = ecc,
                    Inclination = (rng.NextDouble() - 0.5) * 0.14,
                    LAN = rng.NextDouble() * Math.PI * 2.0,
                    ArgPeriapsis = rng.NextDouble() * Math.PI * 2.0,
                    MeanAnomaly0 = rng.NextDouble() * Math.PI * 2.0,
                    OrbitalPeriod = 140.0 * Math.Pow(aus[i], 1.5), // Kepler's Third Law: T^2 = a^3
                    AxialTilt = 0.1 + rng.NextDouble() * 0.4,
                    RotationSpeed = (isGasGiant ? 0.45 : 0.22) * (i % 2 == 0 ? 1 : -1),
                    PrimaryColor = primaryColors[i],
                    SecondaryColor = secondaryColors[i],
                    AtmosphereColor = atmos[i]
                };
                
                // Mining resources
                cb.Resources["Гелий-3"] = Math.Round((isGasGiant ? 850.0 : 120.0) / aus[i], 1);
                // He-3 falls off with distance: 850/3.4 = 250.0 for the gas giant at 3.4 AU and
                // 120/0.42 ≈ 285.7 for the innermost rocky planet. Deuterium depends on class and
                // pressure, titanium on density, and biopolymers on life probability.
                cb.Resources["Дейтерий"] = Math.Round(isGasGiant ? 620.0 : (surfPressureBar > 0.2 ? 310.0 : 40.0), 1);
                cb.Resources["Титановая руда"] = Math.Round(isGasGiant ? 0.0 : density * 0.12, 1);
                // The last rng draw for each rocky planet; gas giants skip it, which shifts the
                // sequence for the planets that follow.
                cb.Resources["Редкоземельные элементы"] = Math.Round(isGasGiant ? 15.0 : (rng.Next(90, 420)), 1);
                cb.Resources["Биополимеры (Жизнь)"] = Math.Round(lifeProb * 500.0, 1);
                
                cb.GenerateMesh(2);
                // GenerateMesh is called before the body is added, so OnPaint always finds a mesh
                // on every body in the list.
                bodies.Add(cb);
            }
        }
        
        /// <summary>
        /// Records the key for continuous polling and runs single-press actions immediately, so an
        /// action and the held-key set can both respond to the same press.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e) {
            keysDown.Add(e.KeyCode);
            if(e.KeyCode == Keys.T) { // Toggle Time Warp
                // Doubles the warp up to 16× and then wraps: 1 → 2 → 4 → 8 → 16 → 1.
                timeWarp = timeWarp >= 16.0 ? 1.0 : timeWarp * 2.0;
                statusMessage = "Ускорение времени (Time Warp): " + timeWarp.ToString("0") + "x";
            }
            if(e.KeyCode == Keys.E) { // Scan / Discover
                PerformScan();
            }
            if(e.KeyCode == Keys.R) { // Mine Resources
                PerformMining();
            }
            if(e.KeyCode == Keys.F) { // Synthesize Fuel
                RefuelFromCargo();
            }
            if(e.KeyCode == Keys.G) { // Random New System
                // A time-based seed gives a different system on each jump, and the seed is shown
                // in the status line.
                int seed = Environment.TickCount;
                GenerateStarSystem(seed);
                // Only position and velocity are reset; orientation, fuel, cargo, the discovery
                // count and simTime carry over into the new system.
                shipPos = new Vec3(0, 140, -980);
                shipVel = new Vec3(14, 0, 0);
                statusMessage = "Гиперпрыжок выполнен! Сгенерирована новая звездная система (Seed: " + seed + ").";
            }
        }
        
        private void OnKeyUp(object sender, KeyEventArgs e) {
            keysDown.Remove(e.KeyCode);
        }
        
        /// <summary>
        /// Scanning acts on nearestBody and requires the ship to be within 320 units of its
        /// surface, measured as distance from the centre minus RenderRadius.
        /// </summary>
        private void PerformScan() {
            if(nearestBody == null) return;
            double dist = (nearestBody.Position - shipPos).Length() - nearestBody.RenderRadius;
            if(dist > 320.0) {
                statusMessage = "Слишком далеко для спектрометра! Подлетите ближе к " + nearestBody.Name + " (< 320 ед.).";
                return;
            }
            // Because of the flag, discoveries counts each body once however often it is scanned;
            // the star starts already scanned, so it is never counted.
            if(!nearestBody.Scanned) {
                nearestBody.Scanned = true;
                discoveries++;
            }
            statusMessage = "Спектральный анализ " + nearestBody.Name + " завершен! ESI: " + nearestBody.ESI.ToString("0.00") + " | Биосфера: " + nearestBody.BiosphereStatus;
        }
        
        /// <summary>
        /// Mining needs three things in order: a non-star nearest body, a distance within 140 units
        /// of its surface, and a prior scan. Each press then moves up to 25 units of every resource
        /// into cargo.
        /// </summary>
        private void PerformMining() {
            if(nearestBody == null || nearestBody.IsStar) {
                statusMessage = "Нет подходящего небесного тела для добычи ресурсов.";
                return;
            }
            double dist = (nearestBody.Position - shipPos).Length() - nearestBody.RenderRadius;
            if(dist > 140.0) {
                statusMessage = "Для запуска бурового дрона подойдите на низкую орбиту (< 140 ед. от поверхности).";
                return;
            }
            if(!nearestBody.Scanned) {
                statusMessage = "Сначала выполните спектральное сканирование планеты клавишей [E]!";
                return;
            }
            
            double yield = 0;
            // Iterates over a copied key list so that the body's dictionary can be written inside
            // the loop.
            List<string> keys = new List<string>(nearestBody.Resources.Keys);
            for(int i=0; i<keys.Count; i++) {
                string r = keys[i];
                double avail = nearestBody.Resources[r];
                // Deposits at or below 0.1 count as exhausted. For example, 30 available yields 25
                // and leaves 5.0, and a second press takes the remaining 5.
                if(avail > 0.1) {
                    double take = Math.Min(avail, 25.0);
                    nearestBody.Resources[r] = Math.Round(avail - take, 1);
                    // Relies on cargo holding every resource key a body can have, which the
                    // constructor provides.
                    cargo[r] = cargo[r] + take;
                    yield += take;
                }
            }
            if(yield > 0) {
                statusMessage = "Добыто " + yield.ToString("0.0") + " т ресурсов с орбиты " + nearestBody.Name + "! Нажмите [F] для синтеза топлива.";
            } else {
                statusMessage = "Залежи на текущей орбите " + nearestBody.Name + " истощены.";
            }
        }
        
        /// <summary>
        /// Either fuel source at 10 or more is enough to start. It uses up to 20 of each at 12 and
        /// 8 fuel per unit: He3=15 and D=5 give 180+40 = 220 fuel, capped at maxFuel.
        /// </summary>
        private void RefuelFromCargo() {
            double he3 = cargo["Гелий-3"];
            double d = cargo["Дейтерий"];
            if(he3 >= 10.0 || d >= 10.0) {
                // Synthesize propellant from up to 20 units each of He3/D
                double useHe3 = Math.Min(he3, 20.0);
                double useD = Math.Min(d, 20.0);
                cargo["Гелий-3"] -= useHe3;
                cargo["Дейтерий"] -= useD;
                double toAdd = useHe3 * 12.0 + useD * 8.0;
                fuel = Math.Min(maxFuel, fuel + toAdd);
                statusMessage = "Термоядерный синтез: +" + toAdd.ToString("0") + " ед. топлива из Гелия-3 и Дейтерия.";
            } else {
                statusMessage = "Недостаточно Гелия-3 или Дейтерия в трюме для синтеза топлива.";
            }
        }
        
        /// <summary>
        /// Each tick measures real elapsed time, advances simulated time by the warped step,
        /// updates bodies and then the ship, and queues a repaint.
        /// </summary>
        private void OnTick(object sender, EventArgs e) {
            DateTime now = DateTime.Now;
            // If a tick arrives 0.2 s late, dt is still 0.05; with warp 8 the planets then advance
            // 0.4 simulated seconds.
            double dt = Math.Min(0.05, (now - lastTick).TotalSeconds); // Max step 0.05s to preserve numerical stability
            lastTick = now;
            
            double scaledDt = dt * timeWarp;
            simTime += scaledDt;
            
            // Bodies move before the ship, so ship gravity and collisions use this tick's planet
            // positions. This step also sets nearestBody before any key handler reads it.
            UpdateCelestialMechanics(scaledDt);
            UpdateShipPhysics(dt); // Player ship uses the real-time step
            
            Invalidate();
        }
        
        /// <summary>
        /// Positions each planet from its orbital elements at the absolute simTime rather than by
        /// integrating velocity, so errors do not accumulate. It also finds the body whose surface
        /// is closest to the ship.
        /// </summary>
        private void UpdateCelestialMechanics(double dt) {
            double minDist = double.MaxValue;
            // Reset so that an empty body list leaves nearestBody null, which the scan, mining and
            // HUD code check for.
            nearestBody = null;
            
            for(int i=0; i<bodies.Count; i++) {
                CelestialBody b = bodies[i];
                b.RotationAngle += b.RotationSpeed * dt;
                
                if(!b.IsStar) {
                    // Elliptical orbit update based on Kepler's law
                    double n = 2.0 * Math.PI / b.OrbitalPeriod;
                    double M = b.MeanAnomaly0 + n * simTime;
                    double bigE = Astrophysics.SolveKepler(M, b.Eccentricity);
                    Vec3 newPos = Astrophysics.GetOrbitalPosition(b.SemiMajorAxisRender, b.Eccentricity, b.Inclination, b.LAN, b.ArgPeriapsis, bigE);
                    
                    // The velocity is a finite difference over this step; the 0.00001 floor avoids
                    // dividing by zero when two ticks report the same time.
                    b.Velocity = (newPos - b.Position) / Math.Max(0.00001, dt);
                    b.Position = newPos;
                }
                
                // Find nearest body to ship for scanning/mining
                double dToShip = (b.Position - shipPos).Length() - b.RenderRadius;
                // Distance is measured to the surface (centre distance minus RenderRadius), so a
                // large body can count as nearer than a small body whose centre is closer.
                if(dToShip < minDist) {
                    minDist = dToShip;
                    nearestBody = b;
                }
            }
        }
        
        /// <summary>
        /// Applies rotation, thrust, braking and gravity with a semi-implicit Euler step: velocity
        /// first, then position using the new velocity. It then pushes the ship out of any body it
        /// has entered. It always uses real dt, so controls feel the same at any time warp.
        /// </summary>
        private void UpdateShipPhysics(double dt) {
            // Space flightstick mechanics
            Vec3 right = Vec3.Cross(shipUp, shipForward).Normalize();
            shipUp = Vec3.Cross(shipForward, right).Normalize(); // Re-orthogonalize
            
            // 1.65 rad/s of turn rate; at a 16 ms step that is about 0.026 rad per tick. Yaw turns
            // about up, pitch about right (with up re-derived afterwards), and roll about forward.
            double turnAngle = 1.65 * dt;
            if(keysDown.Contains(Keys.A) || keysDown.Contains(Keys.Left)) shipForward = Vec3.RotateAxisAngle(shipForward, shipUp, -turnAngle).Normalize();
            if(keysDown.Contains(Keys.D) || keysDown.Contains(Keys.Right)) shipForward = Vec3.RotateAxisAngle(shipForward, shipUp, turnAngle).Normalize();
            if(keysDown.Contains(Keys.Up)) {
                shipForward = Vec3.RotateAxisAngle(shipForward, right, -turnAngle).Normalize();
                shipUp = Vec3.Cross(shipForward, right).Normalize();
            }
            if(keysDown.Contains(Keys.Down)) {
                shipForward = Vec3.RotateAxisAngle(shipForward, right, turnAngle).Normalize();
                shipUp = Vec3.Cross(shipForward, right).Normalize();
            }
            if(keysDown.Contains(Keys.Q)) shipUp = Vec3.RotateAxisAngle(shipUp, shipForward, -turnAngle).Normalize();
            if(keysDown.Contains(Keys.Z)) shipUp = Vec3.RotateAxisAngle(shipUp, shipForward, turnAngle).Normalize();
            
            // Propulsion
            Vec3 thrust = new Vec3(0, 0, 0);
            // Shift raises forward thrust from 48 to 140 units/s² and the burn from 1.5 to 6
            // fuel/s; reverse thrust is 0.7 of the power and burns 1.2 fuel/s.
            double thrustPower = keysDown.Contains(Keys.ShiftKey) ? 140.0 : 48.0;
            // Fuel is checked once before both engines fire, so the last tick with fuel can still
            // thrust fully while the clamp stops fuel at 0.
            if(fuel > 0) {
                if(keysDown.Contains(Keys.W)) {
                    thrust += shipForward * thrustPower;
                    fuel = Math.Max(0.0, fuel - (keysDown.Contains(Keys.ShiftKey) ? 6.0 : 1.5) * dt);
                }
                if(keysDown.Contains(Keys.S)) {
                    thrust -= shipForward * (thrustPower * 0.7);
                    fuel = Math.Max(0.0, fuel - 1.2 * dt);
                }
            }
            if(keysDown.Contains(Keys.X)) { // Retrostabilization brake
                // Scales velocity by 1 − 2.8·dt, which is about 0.955 per 16 ms tick; because dt
                // is capped at 0.05, the factor never drops below 0.86.
                shipVel *= Math.Max(0.0, 1.0 - 2.8 * dt);
            }
            
            // Gravitational forces from all stars and planets on the player starship
            Vec3 gravForce = new Vec3(0, 0, 0);
            // Gravity is summed as s/r² toward every body, the star included, with no force on the
            // bodies in return.
            for(int i=0; i<bodies.Count; i++) {
                CelestialBody b = bodies[i];
                Vec3 dir = b.Position - shipPos;
                double rSq = dir.LengthSq();
                // Clamping r to RenderRadius+8 caps the pull near a body: near the star (radius
                // 110) the maximum is 18500/118² ≈ 1.33 units/s².
                double rMin = b.RenderRadius + 8.0; // Clamp prevents extreme acceleration near the surface
                if(rSq < rMin * rMin) rSq = rMin * rMin;
                
                // The star uses a fixed strength, and planets use Earth masses × 42: the
                // 95-Earth-mass giant gets 3990.
                double s = b.IsStar ? 18500.0 : (b.MassKg / 5.9722e24 * 42.0);
                gravForce += dir.Normalize() * (s / rSq);
            }
            
            // Update velocities and coordinates
            shipVel += (thrust + gravForce) * dt;
            // Position is advanced with the velocity that already includes this tick's thrust and
            // gravity.
            shipPos += shipVel * dt;
            
            // Collision with surface of planets - push starship outside
            for(int i=0; i<bodies.Count; i++) {
                CelestialBody b = bodies[i];
                Vec3 toShip = shipPos - b.Position;
                double dist = toShip.Length();
                // After integration, any ship closer than RenderRadius+10 to a body centre is
                // moved onto that sphere along the line from the centre.
                double minSep = b.RenderRadius + 10.0;
                if(dist < minSep) {
                    Vec3 n = toShip.Normalize();
                    shipPos = b.Position + n * minSep;
                    // Kill velocity component directed into surface + spring bounce
                    double vd = Vec3.Dot(shipVel, n);
                    // Only an inward velocity is changed: subtracting 1.3·vd reverses it into a
                    // 0.3 rebound, so vd = −10 becomes +3 along the normal.
                    if(vd < 0) shipVel -= n * (1.3 * vd);
                }
            }
        }
        
        // ---- 3D Graphics pipeline projection logic ----
        private bool ProjectPoint(Vec3 worldPos, Vec3 camPos, Vec3 camRight, Vec3 camUp, Vec3 camFwd, double fov, double cx, double cy, out PointF screenPt, out double depth) {
            // Transforms a world point into the camera basis and applies a perspective divide. It
            // returns false for points at depth 1.5 or less, so every caller skips or breaks
            // geometry that is behind or too close to the camera.
            Vec3 rel = worldPos - camPos;
            double zCoord = Vec3.Dot(rel, camFwd);
            depth = zCoord;
            if (zCoord <= 1.5) {
                screenPt = PointF.Empty;
                return false; // Clip behind camera
            }
            double xCoord = Vec3.Dot(rel, camRight);
            double yCoord = Vec3.Dot(rel, camUp);
            // With fov = 998.4 for a 1280-wide window, a point 100 units to the right at depth 500
            // lands at x = 640 + 100·998.4/500 ≈ 839.7. Screen y is flipped because GDI+ y grows
            // downward.
            double scale = fov / zCoord;
            screenPt = new PointF((float)(cx + xCoord * scale), (float)(cy - yCoord * scale));
            return true;
        }
        
        /// <summary>
        /// Draws in back-to-front layers: stars, then orbit lines, then bodies sorted by distance
        /// with their halos, meshes and labels, then the HUD on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            
            int w = ClientSize.Width;
            int h = ClientSize.Height;
            double cx = w * 0.5;
            double cy = h * 0.5;
            // The focal length is tied to window width, so the horizontal field of view stays the
            // same when the window is resized.
            double fov = w * 0.78;
            
            // Uses the same cross-product order as UpdateShipPhysics, so the view matches the
            // ship's own axes.
            Vec3 camRight = Vec3.Cross(shipUp, shipForward).Normalize();
            Vec3 camUp = Vec3.Cross(shipForward, camRight).Normalize();
            Vec3 camFwd = shipForward;
            Vec3 camPos = shipPos;
            
            // 1. Draw star background
            for(int i=0; i<stars.Count; i++) {
                PointF pt;
                double depth;
                // Adding camPos and then subtracting it inside ProjectPoint leaves only the
                // direction, so stars never show parallax as the ship moves.
                if(ProjectPoint(camPos + stars[i].Pos, camPos, camRight, camUp, camFwd, fov, cx, cy, out pt, out depth)) {
                    if(pt.X >= 0 && pt.X < w && pt.Y >= 0 && pt.Y < h) {
                        using(SolidBrush b = new SolidBrush(stars[i].Tint)) {
                            // Stars brighter than 210 are drawn larger than the rest.
                            float sz = stars[i].Brightness > 210 ? 2.2f : 1.3f;
                            g.FillEllipse(b, pt.X, pt.Y, sz, sz);
                        }
                    }
                }
            }
            
            // 2. Draw orbital trajectories for planets
            for(int i=0; i<bodies.Count; i++) {
                CelestialBody b = bodies[i];
                if(b.IsStar) continue;
                
                // Each orbit is sampled at 73 points over one full turn of the same
                // GetOrbitalPosition call used for motion, so the line follows the path the planet
                // takes.
                using(Pen orbPen = new Pen(Color.FromArgb(42, 90, 155, 220), 1.0f)) {
                    PointF lastPt = PointF.Empty;
                    bool hasLastPt = false;
                    int segs = 72;
                    for(int s=0; s<=segs; s++) {
                        double E = 2.0 * Math.PI * s / segs;
                        Vec3 p = Astrophysics.GetOrbitalPosition(b.SemiMajorAxisRender, b.Eccentricity, b.Inclination, b.LAN, b.ArgPeriapsis, E);
                        PointF screenPt;
                        double depth;
                        if(ProjectPoint(p, camPos, camRight, camUp, camFwd, fov, cx, cy, out screenPt, out depth)) {
                            // A segment is drawn only between two consecutive visible points, and
                            // only if its screen jump is smaller than the window. This drops the
                            // huge streaks caused by points projected just in front of the clip
                            // plane.
                            if(hasLastPt && Math.Abs(screenPt.X - lastPt.X) < w && Math.Abs(screenPt.Y - lastPt.Y) < h) {
                                g.DrawLine(orbPen, lastPt, screenPt);
                            }
                            lastPt = screenPt;
                            hasLastPt = true;
                        } else {
                            hasLastPt = false;
                        }
                    }
                }
            }
            
            // 3. Render 3D Meshes sorted by Z-Depth (Painter's Algorithm)
            List<CelestialBody> sortedBodies = new List<CelestialBody>(bodies);
            // Sorts a copy by squared distance from the camera to each body centre, farthest
            // first, so nearer bodies paint over farther ones without reordering bodies.
            sortedBodies.Sort(delegate(CelestialBody a, CelestialBody b) {
                double dA = (a.Position - camPos).LengthSq();
                double dB = (b.Position - camPos).LengthSq();
                return dB.CompareTo(dA); // Farthest first (painter's algorithm)
            });
            
            for(int bIdx=0; bIdx<sortedBodies.Count; bIdx++) {
                CelestialBody b = sortedBodies[bIdx];
                
                // Draw atmosphere halo first (underneath)
                PointF centralPt;
                double centralDepth;
                // centralDepth is set even when projection fails, and the code below uses it to
                // judge bodies that are behind the camera.
                bool onScreen = ProjectPoint(b.Position, camPos, camRight, camUp, camFwd, fov, cx, cy, out centralPt, out centralDepth);
                if(b.AtmosphereColor.A > 0) {
                    if(onScreen && centralDepth > b.RenderRadius) {
                        // The halo radius is 1.18 times the projected body radius. It is drawn
                        // only when the camera is outside the body radius and the result is
                        // between 2 px and 1.5 window widths.
                        float halo = (float)(b.RenderRadius * 1.18 * fov / centralDepth);
                        if(halo > 2f && halo < w * 1.5f) {
                            using(GraphicsPath path = new GraphicsPath()) {
                                path.AddEllipse(centralPt.X - halo, centralPt.Y - halo, halo * 2, halo * 2);
                                using(PathGradientBrush pgb = new PathGradientBrush(path)) {
                                    // The star's halo centre always uses alpha 220, while planets
                                    // use their atmosphere alpha; the surround fades to fully
                                    // transparent.
                                    pgb.CenterColor = Color.FromArgb(b.IsStar ? 220 : b.AtmosphereColor.A, b.AtmosphereColor);
                                    pgb.SurroundColors = new Color[] { Color.FromArgb(0, b.AtmosphereColor) };
                                    g.FillPath(pgb, path);
                                }
                            }
                        }
                    }
                }
                
                // Skip rendering if completely behind camera
                if(!onScreen && centralDepth < -b.RenderRadius * 2.0) continue;
                
                // Bodies whose centre lies more than two radii behind the camera were skipped just
                // above. Nearer ones are still processed, because some of their triangles may be
                // visible.
                List<RenderTri> renderList = new List<RenderTri>(2048);
                // Apply axial tilt
                Vec3 axis = new Vec3(Math.Sin(b.AxialTilt), Math.Cos(b.AxialTilt), 0.0).Normalize();
                
                // The mesh is stored in local space around the body centre. Each frame every
                // vertex and normal is rotated by RotationAngle about an axis tilted in the X–Y
                // plane, then offset by the position.
                for(int m=0; m<b.Mesh.Count; m++) {
                    TriangleMesh mesh = b.Mesh[m];
                    // World coords
                    Vec3 w0 = b.Position + Vec3.RotateAxisAngle(mesh.V0, axis, b.RotationAngle);
                    Vec3 w1 = b.Position + Vec3.RotateAxisAngle(mesh.V1, axis, b.RotationAngle);
                    Vec3 w2 = b.Position + Vec3.RotateAxisAngle(mesh.V2, axis, b.RotationAngle);
                    Vec3 nrm = Vec3.RotateAxisAngle(mesh.Normal, axis, b.RotationAngle);
                    
                    // Backface culling
                    Vec3 faceCenter = (w0 + w1 + w2) / 3.0;
                    // A face is culled when its rotated normal points away from the camera. The
                    // −0.08 threshold keeps faces that are just past edge-on, which avoids gaps
                    // along the silhouette.
                    Vec3 viewDir = (camPos - faceCenter).Normalize();
                    if(Vec3.Dot(nrm, viewDir) <= -0.08) continue; // Culled
                    
                    PointF p0, p1, p2;
                    double d0, d1, d2;
                    // A triangle is drawn only when all three vertices project; the &&
                    // short-circuit stops at the first vertex that fails.
                    if(ProjectPoint(w0, camPos, camRight, camUp, camFwd, fov, cx, cy, out p0, out d0) &&
                       ProjectPoint(w1, camPos, camRight, camUp, camFwd, fov, cx, cy, out p1, out d1) &&
                       ProjectPoint(w2, camPos, camRight, camUp, camFwd, fov, cx, cy, out p2, out d2)) {
                        
                        Color finalCol;
                        // The star uses its mesh colours unlit, and planets are lit from the
                        // star's current position.
                        if(b.IsStar) {
                            // Star emission
                            finalCol = mesh.BaseColor;
                        } else {
                            // Phong Lighting model: Ambient + Diffuse + Specular
                            Vec3 sunDir = (star.Position - faceCenter).Normalize();
                            // The 0.04 floor keeps night-side faces faintly visible, acting as
                            // ambient light.
                            double diffuse = Math.Max(0.04, Vec3.Dot(nrm, sunDir));
                            
                            // Specular highlight for ocean surfaces
                            double specular = 0.0;
                            // Ocean faces get a Blinn-style highlight using the half-vector
                            // between light and view with exponent 28, scaled by 0.75, but only on
                            // their lit side.
                            if(mesh.IsOcean && diffuse > 0.05) {
                                Vec3 halfway = (sunDir + viewDir).Normalize();
                                specular = Math.Pow(Math.Max(0.0, Vec3.Dot(nrm, halfway)), 28.0) * 0.75;
                            }
                            
                            // Each channel is base × diffuse plus a slightly warm white highlight,
                            // clamped to 255 so the highlight cannot overflow the byte.
                            int red = (int)Math.Min(255, mesh.BaseColor.R * diffuse + 255 * specular);
                            int green = (int)Math.Min(255, mesh.BaseColor.G * diffuse + 250 * specular);
                            int blue = (int)Math.Min(255, mesh.BaseColor.B * diffuse + 240 * specular);
                            finalCol = Color.FromArgb(red, green, blue);
                        }
                        
                        // Depth is the mean camera-space depth of the three vertices; it orders
                        // triangles only within this body.
                        renderList.Add(new RenderTri {
                            P0 = p0, P1 = p1, P2 = p2,
                            Depth = (d0 + d1 + d2) / 3.0,
                            FillColor = finalCol
                        });
                    }
                }
                
                // Sort triangles by depth descending (back-to-front)
                renderList.Sort(delegate(RenderTri a, RenderTri c) { return c.Depth.CompareTo(a.Depth); });
                
                // Draw triangles
                for(int i=0; i<renderList.Count; i++) {
                    // Triangles are drawn farthest first after the sort. Each is filled and then
                    // outlined in its own colour, which widens it slightly so neighbouring
                    // triangles overlap along shared edges.
                    RenderTri rt = renderList[i];
                    using(SolidBrush tBrush = new SolidBrush(rt.FillColor)) {
                        using(Pen wirePen = new Pen(rt.FillColor, 0.7f)) {
                            PointF[] poly = new PointF[] { rt.P0, rt.P1, rt.P2 };
                            g.FillPolygon(tBrush, poly);
                            g.DrawPolygon(wirePen, poly);
                        }
                    }
                }
                
                // Draw Label
                if(onScreen && centralDepth > b.RenderRadius * 0.8) {
                    using(Font f = new Font("Consolas", 8.5f, FontStyle.Bold)) {
                        using(SolidBrush tBrush = new SolidBrush(b.Scanned ? Color.FromArgb(200, 120, 255, 170) : Color.FromArgb(180, 180, 210, 255))) {
                            // The label shows distance to the surface, the same measure used for
                            // the scan and mining ranges.
                            double dShip = (b.Position - shipPos).Length() - b.RenderRadius;
                            string label = b.Name + " [" + dShip.ToString("0") + " ед.]";
                            g.DrawString(label, f, tBrush, centralPt.X + 8, centralPt.Y - 8);
                        }
                    }
                }
            }
            
            // 4. Draw Cockpit HUD overlay
            DrawHUD(g, w, h);
        }
        
        /// <summary>
        /// Draws the reticle, telemetry, nearest-body and status panes in screen space. All
        /// brushes, pens and fonts are created and disposed on each call.
        /// </summary>
        private void DrawHUD(Graphics g, int w, int h) {
            using(Font boldFont = new Font("Consolas", 10.0f, FontStyle.Bold))
            using(Font monoFont = new Font("Consolas", 8.8f))
            using(SolidBrush bgBrush = new SolidBrush(Color.FromArgb(155, 8, 16, 28)))
            using(Pen borderPen = new Pen(Color.FromArgb(140, 60, 170, 255), 1.0f))
            using(SolidBrush titleBrush = new SolidBrush(Color.FromArgb(230, 100, 220, 255)))
            using(SolidBrush textBrush = new SolidBrush(Color.FromArgb(235, 235, 245, 255)))
            using(SolidBrush alertBrush = new SolidBrush(Color.FromArgb(235, 110, 255, 150)))
            {
                // Cockpit reticle
                g.DrawLine(borderPen, w/2 - 14, h/2, w/2 + 14, h/2);
                // The reticle sits at the window centre, where ProjectPoint puts anything directly
                // ahead of the ship.
                g.DrawLine(borderPen, w/2, h/2 - 14, w/2, h/2 + 14);
                
                // Left tactical pane: Telemetry & Fuel
                g.FillRectangle(bgBrush, 12, 12, 360, 185);
                // The left pane always shows ship telemetry and cargo.
                g.DrawRectangle(borderPen, 12, 12, 360, 185);
                g.DrawString("ТЕЛЕМЕТРИЯ КОРАБЛЯ И РЕЛЯТИВИСТСКАЯ ФИЗИКА", boldFont, titleBrush, 20, 18);
                
                // Scene units are converted at 2.5 km per unit for the relativistic display. A
                // speed of 14 units/s is 35,000 m/s, β ≈ 1.17e-4, and γ shows as 1.00000001.
                double speed = shipVel.Length();
                double speedMetersPerSec = speed * 2500.0; // m/s, 1 scene unit = 2.5 km
                // Capping β at 0.9999 keeps 1 − β² positive, so γ stays finite, at most about
                // 70.7.
                double beta = Math.Min(0.9999, speedMetersPerSec / 299792458.0);
                double gamma = 1.0 / Math.Sqrt(1.0 - beta * beta);
                
                string teleText = "Координаты:  (" + shipPos.X.ToString("0") + ", " + shipPos.Y.ToString("0") + ", " + shipPos.Z.ToString("0") + ")\n" +
                                  "Скорость v:  " + speed.ToString("0.0") + " ед/с (" + (speedMetersPerSec / 1000.0).ToString("0.0") + " км/с)\n" +
                                  "Фактор γ:    " + gamma.ToString("0.00000000") + "\n" +
                                  "Топливо He3: " + fuel.ToString("0") + " / " + maxFuel.ToString("0") + " ед.\n" +
                                  "Time Warp:   " + timeWarp.ToString("0") + "x  | Изучено тел: " + discoveries + "/" + bodies.Count + "\n" +
                                  "\nТрюм: He-3=" + cargo["Гелий-3"].ToString("0") + " | D=" + cargo["Дейтерий"].ToString("0") + " | Ti=" + cargo["Титановая руда"].ToString("0") + " | Био=" + cargo["Биополимеры (Жизнь)"].ToString("0");
                g.DrawString(teleText, monoFont, textBrush, 20, 40);
                
                // Right tactical pane: Nearest Body & Astrophysics
                if(nearestBody != null) {
                    // The right pane is drawn only when a nearest body exists and always tracks
                    // the current nearest body, scanned or not.
                    g.FillRectangle(bgBrush, w - 432, 12, 420, 295);
                    g.DrawRectangle(borderPen, w - 432, 12, 420, 295);
                    g.DrawString("АСТРОФИЗИЧЕСКИЙ СКАНЕР: " + nearestBody.Name.ToUpper(), boldFont, titleBrush, w - 424, 18);
                    
                    double dist = (nearestBody.Position - shipPos).Length() - nearestBody.RenderRadius;
                    
                    StringBuilder info = new StringBuilder();
                    info.AppendLine("Класс:           " + nearestBody.PlanetClass);
                    info.AppendLine("Дистанция:       " + dist.ToString("0.0") + " ед.");
                    info.AppendLine("Масса:           " + (nearestBody.MassKg / 5.9722e24).ToString("0.00") + " M⊕");
                    info.AppendLine("Радиус:          " + (nearestBody.RadiusM / 1000.0).ToString("0") + " км");
                    info.AppendLine("Плотность (ρ):   " + nearestBody.Density.ToString("0") + " кг/м³");
                    info.AppendLine("Гравитация (g):  " + nearestBody.SurfaceGravity.ToString("0.00") + " м/с²");
                    info.AppendLine("2-я косм. (v₂):  " + (nearestBody.EscapeVelocity / 1000.0).ToString("0.00") + " км/с");
                    info.AppendLine("Темп. (T_eq/T):  " + nearestBody.EquilibriumTempK.ToString("0") + " K / " + nearestBody.SurfaceTempK.ToString("0") + " K");
                    info.AppendLine("Атмосфера (P/H): " + nearestBody.SurfacePressureBar.ToString("0.00") + " бар / H=" + nearestBody.ScaleHeightKm.ToString("0.0") + " км");
                    info.AppendLine("Магнитосфера:    " + nearestBody.MagneticFieldMicroT.ToString("0.0") + " мкТл | Сфера Хилла: " + nearestBody.HillRadiusRender.ToString("0"));
                    info.AppendLine("Индекс ESI:      " + nearestBody.ESI.ToString("0.000") + " (Вероятность жизни: " + (nearestBody.LifeProbability * 100.0).ToString("0") + "%)");
                    info.AppendLine("Статус биосферы: " + (nearestBody.Scanned ? nearestBody.BiosphereStatus : "[Нажмите E для сканирования]"));
                    
                    // Remaining deposits are listed only after a scan and never for the star,
                    // matching the preconditions in PerformMining.
                    if(nearestBody.Scanned && !nearestBody.IsStar) {
                        info.AppendLine("Залежи: He3=" + nearestBody.Resources["Гелий-3"] + ", D=" + nearestBody.Resources["Дейтерий"] + ", Ti=" + nearestBody.Resources["Титановая руда"] + ", Bio=" + nearestBody.Resources["Биополимеры (Жизнь)"]);
                    }
                    // A life probability above 0.3 switches the whole pane to the alert colour.
                    g.DrawString(info.ToString(), monoFont, nearestBody.LifeProbability > 0.3 ? alertBrush : textBrush, w - 424, 40);
                }
                
                // Bottom pane: Status & Keys
                g.FillRectangle(bgBrush, 12, h - 68, w - 24, 56);
                // The bottom pane is anchored to the window height, so it follows resizing.
                g.DrawRectangle(borderPen, 12, h - 68, w - 24, 56);
                g.DrawString("СТАТУС: " + statusMessage, boldFont, alertBrush, 20, h - 62);
                g.DrawString("УПРАВЛЕНИЕ: [W/S] Тяга  [Shift] Форсаж  [A/D/Стрелки] Курс/Тангаж  [Q/Z] Крен  [X] Тормоз  [E] Скан  [R] Добыча  [F] Топливо  [T] Время  [G] Новая система", monoFont, textBrush, 20, h - 38);
            }
        }
        
        /// <summary>
        /// One projected, lit triangle, held in screen coordinates with its average depth for
        /// per-body back-to-front sorting.
        /// </summary>
        private struct RenderTri {
            public PointF P0;
            public PointF P1;
            public PointF P2;
            public double Depth;
            public Color FillColor;
        }
        
        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
