/*
 * Data passed into and out of vehicle placement: the query, a result carrying a verdict,
 * footprint, surface height and trace lines, ground and water readings, probe hits, and a probe
 * contract that adds occupancy checks to ISurfaceProbe.
 */
using System.Collections.Generic;
using JalraNix.IVVaultMenu.Core;

namespace JalraNix.IVVaultMenu.Spawning
{
    // What the placement code knows (where the player is) and asks (where the car
    // goes). No game calls in here.
    internal struct PlacementQuery
    {
        public SpawnKind Kind;
        public VehicleSize Size;
        public float PlayerX;
        public float PlayerY;
        public float FeetZ;
        public float ForwardX;
        public float ForwardY;
        public float BoatSearchMeters;
        public bool SkipObstacles;
    }

    internal struct Point2
    {
        public float X;
        public float Y;
    }

    internal struct Placement
    {
        public Verdict Verdict;
        public Footprint Footprint;
        public float SurfaceZ;
        public List<string> Trace;
    }

    internal struct GroundReading
    {
        public float? Ground;
        public float? Water;
        public bool IsWater;
        public float? Surface;
    }

    internal struct ProbeHit
    {
        public float X;
        public float Y;
        public float Z;
        public bool IsWater;
    }

    /// <summary>
    /// Adds two occupancy tests over a footprint, one at a single height and one between a bottom
    /// and a top height.
    /// </summary>
    internal interface IPlacementProbe : ISurfaceProbe
    {
        bool EntityIn(Footprint footprint, float z);
        bool AreaOccupied(Footprint footprint, float bottom, float top);
    }

    internal enum DirectSpawn
    {
        None = 0,
        Replace = 1,
        Beside = 2,
    }
}
