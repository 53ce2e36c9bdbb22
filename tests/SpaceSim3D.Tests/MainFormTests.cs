/*
 * Plays the game through TestForm as a user would, pressing keys and running timer ticks, then
 * reads the form's private fields by reflection. It checks the starting system, flight controls,
 * time warp, scanning, mining, fuel synthesis, hyperjump, refusal messages, gravity and surface
 * collision. Each test builds its own form inside a using block, so no state carries between
 * tests. Most tests run one tick first, or place the ship with ShipAbove, before acting, so
 * positions and the nearest body are set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace SpaceSim3D.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Cargo and deposit dictionaries are keyed by these resource names, so lookups must match
        /// them exactly.
        /// </summary>
        private const string He3 = "Гелий-3";
        private const string Deuterium = "Дейтерий";

        [Fact]
        public void StartShowsTheStarAndSixPlanetsOnTheirOrbits()
        {
            using(TestForm form = new TestForm())
            {
                // The star is at index 0, followed by six planets.
                Assert.Equal(7, form.Bodies.Count);
                Assert.True(form.Bodies[0].IsStar);
                form.Tick(1);
                foreach(CelestialBody b in form.Bodies)
                {
                    Assert.NotEmpty(b.Mesh);
                    if(b.IsStar) continue;
                    double a = b.SemiMajorAxisRender;
                    // Measured from the origin, each planet must sit between periapsis a(1 − e)
                    // and apoapsis a(1 + e), within 1e-6.
                    Assert.InRange(b.Position.Length(), a * (1 - b.Eccentricity) - 1e-6, a * (1 + b.Eccentricity) + 1e-6);
                }
                // PaintFrame clears to black first, so any non-black pixel was drawn by OnPaint.
                using(Bitmap frame = form.PaintFrame())
                {
                    int black = Color.Black.ToArgb();
                    Assert.NotEqual(black, frame.GetPixel(600, 450).ToArgb()); // the star straight ahead
                    Assert.NotEqual(black, frame.GetPixel(30, frame.Height - 20).ToArgb()); // the HUD's status pane
                }
            }
        }

        [Fact]
        public void ThrustTurnAndBrakeFlyTheShip()
        {
            using(TestForm form = new TestForm())
            {
                form.Tick(1);
                // The forward direction is captured before turning, so the thrust check measures
                // speed gained along the starting heading.
                Vec3 forward = form.Get<Vec3>("shipForward");
                double along = Vec3.Dot(form.Get<Vec3>("shipVel"), forward);
                form.Hold(Keys.W, 10);
                // Ten ticks of W must add more than 20 units of speed along that heading.
                Assert.True(Vec3.Dot(form.Get<Vec3>("shipVel"), forward) > along + 20);
                Assert.True(form.Get<double>("fuel") < 1000.0);

                form.Hold(Keys.D, 10);
                // Holding D swings the heading far enough that its X component passes 0.5.
                Assert.True(form.Get<Vec3>("shipForward").X > 0.5);

                double speed = form.Get<Vec3>("shipVel").Length();
                form.Hold(Keys.X, 10);
                // Ten ticks of X must cut the speed to less than half.
                Assert.True(form.Get<Vec3>("shipVel").Length() < speed * 0.5);
            }
        }

        [Fact]
        public void TimeWarpDoublesUpToSixteenThenReturnsToOne()
        {
            using(TestForm form = new TestForm())
            {
                // Starting from 1, each T press doubles the warp until 16, and the next press
                // wraps back to 1.
                foreach(double expected in new double[] { 2, 4, 8, 16, 1 })
                {
                    form.Press(Keys.T);
                    Assert.Equal(expected, form.Get<double>("timeWarp"));
                }
            }
        }

        [Fact]
        public void ScanMarksThePlanetAndCountsOneDiscovery()
        {
            using(TestForm form = new TestForm())
            {
                form.Tick(1);
                CelestialBody planet = form.Bodies[3];
                // At 200 above the surface the planet is within scanner range and becomes the
                // nearest body.
                form.ShipAbove(planet, 200);
                Assert.Same(planet, form.Get<CelestialBody>("nearestBody"));
                form.Press(Keys.E);
                Assert.True(planet.Scanned);
                Assert.Equal(1, form.Get<int>("discoveries"));
                // Scanning an already scanned body leaves the discovery count unchanged.
                form.Press(Keys.E);
                Assert.Equal(1, form.Get<int>("discoveries"));
            }
        }

        [Fact]
        public void MiningMovesUpToTwentyFiveOfEachResourceIntoTheCargo()
        {
            using(TestForm form = new TestForm())
            {
                form.Tick(1);
                CelestialBody planet = form.Bodies[3];
                // 60 is low enough for the drilling drone, and the scan comes first because mining
                // an unscanned body is refused.
                form.ShipAbove(planet, 60);
                form.Press(Keys.E);
                Dictionary<string, double> before = new Dictionary<string, double>(planet.Resources);
                form.Press(Keys.R);
                foreach(KeyValuePair<string, double> deposit in before)
                {
                    // Deposits above 0.1 yield min(value, 25), others nothing; the remainder is
                    // rounded to one decimal, so a deposit of 40.37 leaves 25 in cargo and 15.4 on
                    // the planet.
                    double take = deposit.Value > 0.1 ? Math.Min(deposit.Value, 25.0) : 0.0;
                    Assert.Equal(take, form.Cargo[deposit.Key], 6);
                    Assert.Equal(Math.Round(deposit.Value - take, 1), planet.Resources[deposit.Key], 6);
                }
                // This planet's Helium-3 deposit is at least 25, so a full 25 arrives.
                Assert.Equal(25.0, form.Cargo[He3], 6);
            }
        }

        [Fact]
        public void FuelIsSynthesizedFromHeliumAndDeuteriumUpToTheMaximum()
        {
            using(TestForm form = new TestForm())
            {
                form.Cargo[He3] = 30;
                form.Cargo[Deuterium] = 30;
                form.Set("fuel", 500.0);
                form.Press(Keys.F);
                // One press turns 20 of each into fuel at 12 and 8 per unit: 500 + 240 + 160 =
                // 900, leaving 10 of each.
                Assert.Equal(500.0 + 20 * 12 + 20 * 8, form.Get<double>("fuel"), 6);
                Assert.Equal(10.0, form.Cargo[He3], 6);
                Assert.Equal(10.0, form.Cargo[Deuterium], 6);
                form.Press(Keys.F);
                // The second press, with 10 of each left, would pass the limit and stops at 1000.
                Assert.Equal(1000.0, form.Get<double>("fuel"), 6);
            }
        }

        [Fact]
        public void HyperjumpMakesANewSystemAndReturnsTheShipToItsStart()
        {
            using(TestForm form = new TestForm())
            {
                CelestialBody oldPlanet = form.Bodies[1];
                // The ship is moved off its start first, so the reset to the start position is
                // visible.
                form.Set("shipPos", new Vec3(500, 0, 0));
                form.Press(Keys.G);
                Assert.Equal(7, form.Bodies.Count);
                Assert.DoesNotContain(oldPlanet, form.Bodies);
                // The count stays at seven, but no old body object remains and the star's seed has
                // changed.
                Assert.NotEqual(20261118, form.Bodies[0].Seed);
                Assert.Equal(new Vec3(0, 140, -980), form.Get<Vec3>("shipPos"));
            }
        }

        [Fact]
        public void RefusalsSayWhy()
        {
            using(TestForm form = new TestForm())
            {
                form.Press(Keys.R); // before the first tick no body is near
                Assert.StartsWith("Нет подходящего", form.Status);
                // The star is neither a mining target nor close enough to scan from 400 above it.
                form.ShipAbove(form.Bodies[0], 400); // the star, out of scanner range
                form.Press(Keys.R);
                Assert.StartsWith("Нет подходящего", form.Status);
                form.Press(Keys.E);
                Assert.StartsWith("Слишком далеко", form.Status);

                CelestialBody planet = form.Bodies[3];
                form.ShipAbove(planet, 200);
                form.Press(Keys.R);
                // Scan range reaches 200 but drilling does not, so mining is refused with the
                // drone message.
                Assert.StartsWith("Для запуска бурового дрона", form.Status);
                form.ShipAbove(planet, 60);
                form.Press(Keys.R);
                Assert.StartsWith("Сначала выполните", form.Status);
                form.Press(Keys.E);
                // The keys are copied to a list first, so the loop does not enumerate the
                // dictionary it writes to.
                foreach(string resource in new List<string>(planet.Resources.Keys)) planet.Resources[resource] = 0;
                form.Press(Keys.R);
                Assert.StartsWith("Залежи на текущей орбите", form.Status);

                form.Cargo[He3] = 9;
                form.Cargo[Deuterium] = 9;
                form.Set("fuel", 500.0);
                form.Press(Keys.F);
                // With only 9 of each, synthesis is refused and fuel stays at 500.
                Assert.StartsWith("Недостаточно", form.Status);
                Assert.Equal(500.0, form.Get<double>("fuel"));
            }
        }

        [Fact]
        public void GravityPullsTowardTheStarAndSurfacesPushTheShipOut()
        {
            using(TestForm form = new TestForm())
            {
                form.Set("shipPos", new Vec3(0, 500, 0));
                form.Set("shipVel", new Vec3(0, 0, 0));
                form.Tick(5);
                // At rest 500 above the star at the origin, five ticks give a downward velocity.
                Assert.True(form.Get<Vec3>("shipVel").Y < 0);

                form.Set("shipPos", new Vec3(0, 30, 0));
                form.Tick(1);
                // Placed 30 from the centre, one tick pushes the ship out to at least the star's
                // radius plus 10.
                Assert.True(form.Get<Vec3>("shipPos").Length() >= form.Bodies[0].RenderRadius + 10.0 - 1e-9);
            }
        }
    }
}
