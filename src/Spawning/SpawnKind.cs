namespace JalraNix.IVVaultMenu.Spawning
{
		// --- What KIND of thing is being placed. ---
		internal enum SpawnKind
		{
				/// <summary>
				/// Land is the zero value, so an unset SpawnKind means Land.
				/// </summary>
				Land,
				Boat,
				Helicopter
		}
}
