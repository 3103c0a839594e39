/*
 * Maps vehicle model names to the labels shown for them, kept as four two-column string tables:
 * cars, bikes, helicopters and boats. Of picks the table for a category, and LabelOf runs through
 * that table's rows, comparing column 0 with the model name and returning column 1 of the first
 * row that matches. Column 0 always holds the model name and column 1 the label, so new rows must
 * keep that order. Of returns the static array itself, not a copy, so anything a caller writes
 * into it is seen by every later lookup.
 */
using System;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// Every model we offer, one flat table per category: the model name, then the label shown for it.
    /// </summary>
    internal static class VehicleTable
    {
        /// <summary>Returns the table for the named category.</summary>
        public static string[, ] Of(VehicleCategory category)
        {
            // Only bikes, helicopters and boats have their own cases. Every other value goes to
            // the cars table, including a number cast to VehicleCategory that names no member.
            switch (category)
            {
                // Each case returns the shared array, so a caller gets the same instance on every
                // call.
                case VehicleCategory.Bikes:
                    return Bikes;
                case VehicleCategory.Helicopters:
                    return Helicopters;
                case VehicleCategory.Boats:
                    return Boats;
                default:
                    // The fallback means a category with no case of its own is handled as cars.
                    // Showing such a category its own models takes both a table and a case here.
                    return Cars;
            }
        }

        /// <summary>The friendly name for a model, or null when the table does not name it.</summary>
        public static string LabelOf(VehicleCategory category, string modelName)
        {
            // Going through Of gives LabelOf the same fallback, so an unlisted category searches
            // the cars table. For example, asking for "infernus" under such a category still
            // returns "Infernus".
            var table = Of(category);
            // GetLength(0) is the number of rows. The Helicopters table has 7 rows, so i runs from
            // 0 to 6.
            for (int i = 0; i < table.GetLength(0); i++)
            {
                // String == compares the characters exactly and is case-sensitive, so "Admiral"
                // does not find the row for "admiral". The first row that matches wins. A null
                // model name equals no entry, so the loop ends and null is returned.
                if (table[i, 0] == modelName) return table[i, 1];
            }

            // Reached when no row in the chosen table matches. This covers a name that is spelled
            // in another case, a name that sits in a different category's table, or a null name.
            // Callers have to expect null here, not an empty string.
            return null;
        }

        /// <summary>Cars.</summary>
        public static readonly string[, ] Cars = {
            {"admiral", "Admiral"},
            {"airtug", "Airtug"},
            {"ambulance", "Ambulance"},
            {"banshee", "Banshee"},
            {"benson", "Benson"},
            {"biff", "Biff"},
            {"blista", "Blista Compact"},
            {"bobcat", "Bobcat"},
            {"boxville", "Boxville"},
            {"buccaneer", "Buccaneer"},
            {"burrito", "Burrito"},
            {"burrito2", "Burrito (Laundromat)"},
            {"bus", "Bus"},
            {"cabby", "Cabby"},
            {"cavalcade", "Cavalcade"},
            {"chavos", "Chavos"},
            {"cognoscenti", "Cognoscenti"},
            {"comet", "Comet"},
            {"coquette", "Coquette"},
            {"df8", "DF8-90"},
            {"dilettante", "Dilettante"},
            {"dukes", "Dukes"},
            {"e109", "E109"},
            {"emperor", "Emperor"},
            {"emperor2", "Emperor (rusty)"},
            {"esperanto", "Esperanto"},
            {"faction", "Faction"},
            {"fbi", "FIB Buffalo"},
            {"feltzer", "Feltzer"},
            {"feroci", "Feroci"},
            {"feroci2", "Feroci (taxi)"},
            {"firetruk", "Fire Truck"},
            {"flatbed", "Flatbed"},
            {"forklift", "Forklift"},
            {"fortune", "Fortune"},
            {"futo", "Futo"},
            {"fxt", "Cavalcade FXT"},
            {"habanero", "Habanero"},
            {"hakumai", "Hakumai"},
            {"huntley", "Huntley Sport"},
            {"infernus", "Infernus"},
            {"ingot", "Ingot"},
            {"intruder", "Intruder"},
            {"landstalker", "Landstalker"},
            {"lokus", "Lokus"},
            {"manana", "Manana"},
            {"marbella", "Marbelle"},
            {"merit", "Merit"},
            {"minivan", "Minivan"},
            {"moonbeam", "Moonbeam"},
            {"mrtasty", "Mr. Tasty"},
            {"mule", "Mule"},
            {"noose", "NOOSE Cruiser"},
            {"nstockade", "Enforcer"},
            {"oracle", "Oracle"},
            {"packer", "Packer"},
            {"patriot", "Patriot"},
            {"perennial", "Perennial"},
            {"perennial2", "Perennial (FlyUS)"},
            {"peyote", "Peyote"},
            {"phantom", "Phantom"},
            {"pinnacle", "Pinnacle"},
            {"pmp600", "PMP 600"},
            {"police", "Police Cruiser"},
            {"police2", "Police Patrol"},
            {"polpatriot", "NOOSE Patriot"},
            {"pony", "Pony"},
            {"premier", "Premier"},
            {"pres", "Presidente"},
            {"primo", "Primo"},
            {"pstockade", "Police Stockade"},
            {"rancher", "Rancher"},
            {"rebla", "Rebla"},
            {"ripley", "Ripley"},
            {"romero", "Romero"},
            {"rom", "Roman's Taxi"},
            {"ruiner", "Ruiner"},
            {"sabre", "Sabre"},
            {"sabre2", "Sabre (classic)"},
            {"sabregt", "Sabre GT"},
            {"schafter", "Schafter"},
            {"sentinel", "Sentinel"},
            {"solair", "Solair"},
            {"speedo", "Speedo"},
            {"stalion", "Stallion"},
            {"steed", "Steed"},
            {"stockade", "Securicar"},
            {"stratum", "Stratum"},
            {"stretch", "Stretch"},
            {"sultan", "Sultan"},
            {"sultanrs", "Sultan RS"},
            {"taxi", "Taxi"},
            {"taxi2", "Taxi (Merit)"},
            {"trash", "Trashmaster"},
            {"turismo", "Turismo"},
            {"uranus", "Uranus"},
            {"vigero", "Vigero"},
            {"vigero2", "Vigero (rusty)"},
            {"vincent", "Vincent"},
            {"virgo", "Virgo"},
            {"voodoo", "Voodoo"},
            {"washington", "Washington"},
            {"willard", "Willard"},
            {"yankee", "Yankee"},
            {"gburrito", "Gang Burrito"},
            {"slamvan", "Slamvan"},
            {"towtruck", "Tow Truck"},
            {"regina", "Regina"},
            {"yankee2", "Yankee (box)"},
            {"bullet", "Bullet GT"},
            {"f620", "F620"},
            {"serrano", "Serrano"},
            {"superd", "Super Diamond"},
            {"superd2", "Super Drop Diamond"},
            {"tampa", "Tampa"},
            {"apc", "APC"},
            {"buffalo", "Buffalo"},
            {"caddy", "Caddy"},
            {"limo2", "Stretch E"},
            {"police3", "Police Buffalo"},
            {"police4", "Police Stinger"},
            {"schafter2", "Schafter (TBoGT)"},
        };

        /// <summary>Bikes.</summary>
        public static readonly string[, ] Bikes = {
            {"bobber", "Freeway"},
            {"faggio", "Faggio"},
            {"hellfury", "Hellfury"},
            {"nrg900", "NRG 900"},
            {"pcj", "PCJ 600"},
            {"sanchez", "Sanchez"},
            {"zombieb", "Zombie"},
            {"angel", "Angel"},
            {"bati", "Bati 800"},
            {"bati2", "Bati Custom"},
            {"daemon", "Daemon"},
            {"diabolus", "Diabolus"},
            {"double", "Double T"},
            {"hakuchou", "Hakuchou"},
            {"hexer", "Hexer"},
            {"innovation", "Innovation"},
            {"lycan", "Lycan"},
            {"nightblade", "Nightblade"},
            {"revenant", "Revenant"},
            {"wayfarer", "Wayfarer"},
            {"wolfsbane", "Wolfsbane"},
            {"double2", "Double T Custom"},
            {"hakuchou2", "Hakuchou Custom"},
            {"akuma", "Akuma"},
            {"vader", "Vader"},
        };

        /// <summary>Helicopters.</summary>
        public static readonly string[, ] Helicopters = {
            {"annihilator", "Annihilator"},
            {"maverick", "Maverick"},
            {"polmav", "Police Maverick"},
            {"tourmav", "Helitours Maverick"},
            {"buzzard", "Buzzard"},
            {"swift", "Swift"},
            {"skylift", "Skylift"},
        };

        /// <summary>Boats.</summary>
        public static readonly string[, ] Boats = {
            {"dinghy", "Dinghy"},
            {"jetmax", "Jetmax"},
            {"marquis", "Marquis"},
            {"predator", "Police Predator"},
            {"reefer", "Reefer"},
            {"squalo", "Squalo"},
            {"tropic", "Tropic"},
            {"tuga", "Tug"},
            {"smuggler", "Smuggler"},
            {"floater", "Floater"},
            {"blade", "Blade"},
        };
    }
}
