namespace JalraNix.IVVaultMenu.Features {
    // one item of clothing: the engine's number for the slot, the menu's text key,
    // and whether it is a prop
    internal sealed class ClothingSlot {
        ClothingSlot(int id, string key, bool prop) {
            Id = id;
            Key = key;
            IsProp = prop;
        }

        /// <summary>
        /// Components and props share Ids 0 and 1, so IsProp tells them apart; prop Ids also index
        /// a two-element count array.
        /// </summary>
        public int Id { get; private set; }
        /// <summary>
        /// The text key must start with "clothing.", since the log trims that prefix off.
        /// </summary>
        public string Key { get; private set; }
        public bool IsProp { get; private set; }

        // the ped components, in menu order
        public static readonly ClothingSlot[] Components = {
            new ClothingSlot(0, "clothing.head", false),
            new ClothingSlot(7, "clothing.hair", false),
            new ClothingSlot(10, "clothing.face", false),
            new ClothingSlot(1, "clothing.torso", false),
            new ClothingSlot(6, "clothing.jacket", false),
            new ClothingSlot(2, "clothing.legs", false),
            new ClothingSlot(4, "clothing.hands", false),
            new ClothingSlot(5, "clothing.feet", false),
            new ClothingSlot(3, "clothing.accessories", false),
            new ClothingSlot(8, "clothing.extras", false),
            new ClothingSlot(9, "clothing.teeth", false)
        };

        // hat and glasses, set as props
        public static readonly ClothingSlot[] Props = {
            new ClothingSlot(0, "clothing.hat", true),
            new ClothingSlot(1, "clothing.glasses", true)
        };
    }
}
