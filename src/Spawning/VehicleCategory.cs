namespace JalraNix.IVVaultMenu.Spawning
{
		// --- The category of vehicle. ---
		internal enum VehicleCategory
		{
				/// <summary>
				/// Cars comes first, so a default VehicleCategory value is Cars.
				/// </summary>
				Cars,
				Bikes,
				Helicopters,
				Boats
		}
}
