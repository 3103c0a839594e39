using System.Collections.Generic;
using GTA;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// The rows of VehicleTable whose model the running game has.
    /// </summary>
    internal static class VehicleCatalog
    {
        public static List<VehicleChoice> Available(VehicleCategory category)
        {
            var table = VehicleTable.Of(category);
            var choices = new List<VehicleChoice>();
            for (int i = 0; i < table.GetLength(0); i++)
            {
                // Checked as RequestTyped checks a typed name: any exception counts as "not a vehicle".
                bool isVehicle;
                try
                {
                    Model model = new Model(table[i, 0]);
                    isVehicle = model.isValid && model.isVehicle;
                }
                catch
                {
                    isVehicle = false;
                }
                if (isVehicle) choices.Add(new VehicleChoice { ModelName = table[i, 0], DisplayName = table[i, 1] });
            }
            return choices;
        }
    }
}
