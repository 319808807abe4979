namespace Element
{
    /// <summary>
    /// Tiles of the "Elements" sheet (8 x 3). Board values 0, 2, 4, 6 are the Earth, Water, Fire and
    /// Air zones, +1 their hazard form; 23 is the centre of each hazard area.
    /// </summary>
    enum GameTile
    {
        FirstElement = 8,
        EarthElement = FirstElement,
        WaterElement = 9,
        FireElement = 10,
        WindElement = 11,
        /// <summary>
        /// Values 13 and 14 have no name here, so Overlay and EmptyElement are not adjacent.
        /// </summary>
        Overlay = 12,
        EmptyElement = 15,          // tiles above this can't be entered
        BlueHole = 16,
        GreenHole = 17,
        YellowHole = 18,
        RedHole = 19
    }
}
