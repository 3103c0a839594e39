namespace JalraNix.IVVaultMenu.Spawning
{
		// --- Why a spawn point failed. ---
		internal enum Verdict
		{
				/// <summary>
				/// Ok is the zero value, so an unset Verdict reads as success.
				/// </summary>
				Ok,
				NoRoom,
				VehicleInWay,
				NoGround,
				TooSteep,
				OnWater,
				NeedsWater,
				NoHelicopterSpace
		}
}
