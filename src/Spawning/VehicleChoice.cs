/*
 * Holds one vehicle option as a model name paired with a display name.
 */
namespace JalraNix.IVVaultMenu.Spawning
{
		internal struct VehicleChoice
		{
				public string ModelName;
				public string DisplayName;
		}
}
