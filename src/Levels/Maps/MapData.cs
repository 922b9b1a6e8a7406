/*
 * Turns a map name into a MapData bundle copied from one of five static layout classes. Each
 * layout gives a grid size, per-cell element, square and obstacle lists, an optional extra string
 * and a tint color. Non-empty per-cell lists hold MapRows × MapCols entries, and "" marks a cell
 * with nothing. The MapData fields point at the layouts' own static lists rather than copies.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Levels.Maps
{
public static class MapRegistry
{
    /// <summary>
    /// The match is exact and case-sensitive; any other name, null included, falls to default and
    /// returns null, so callers must check the result.
    /// </summary>
    public static MapData Get(string mapName)
    {
        switch (mapName)
        {
            // Each call builds a new MapData, but the list fields are references to the static
            // readonly lists, so changing a returned list's contents changes what every later Get
            // for that map returns.
            case "Numbers": return new MapData {
                MapRows = Numbers.MapRows,
                MapCols = Numbers.MapCols,
                MapElements = Numbers.MapElements,
                MapExtra = Numbers.MapExtra,
                MapSquares = Numbers.MapSquares,
                MapObstacles = Numbers.MapObstacles,
                MapColor = Numbers.MapColor
            };
            case "Shapes": return new MapData
            {
                MapRows = Shapes.MapRows,
                MapCols = Shapes.MapCols,
                MapElements = Shapes.MapElements,
                MapExtra = Shapes.MapExtra,
                MapSquares = Shapes.MapSquares,
                MapObstacles = Shapes.MapObstacles,
                MapColor = Shapes.MapColor
            };
            case "Senses": return new MapData
            {
                MapRows = Senses.MapRows,
                MapCols = Senses.MapCols,
                MapElements = Senses.MapElements,
                MapExtra = Senses.MapExtra,
                MapSquares = Senses.MapSquares,
                MapObstacles = Senses.MapObstacles,
                MapColor = Senses.MapColor
            };
            case "City": return new MapData
            {
                MapRows = City.MapRows,
                MapCols = City.MapCols,
                MapElements = City.MapElements,
                MapExtra = City.MapExtra,
                MapSquares = City.MapSquares,
                MapObstacles = City.MapObstacles,
                MapColor = City.MapColor
            };
            case "Zoo": return new MapData
            {
                MapRows = Zoo.MapRows,
                MapCols = Zoo.MapCols,
                MapElements = Zoo.MapElements,
                MapExtra = Zoo.MapExtra,
                MapSquares = Zoo.MapSquares,
                MapObstacles = Zoo.MapObstacles,
                MapColor = Zoo.MapColor
            };

            default: return null;
        }
    }
}

/// <summary>
/// Field bag filled by MapRegistry.Get; it adds no checks, so list lengths are whatever the layout
/// class supplies.
/// </summary>
public class MapData
{
    /// <summary>
    /// MapRows × MapCols is the cell count; for Numbers, 3 × 4 = 12, matching the 12 entries in its
    /// MapElements and MapSquares.
    /// </summary>
    public int MapRows;
    public int MapCols;
    public List<string> MapElements;
    /// <summary>
    /// Null in every layout except City, which sets "road".
    /// </summary>
    public string MapExtra;
    public List<string> MapSquares;
    /// <summary>
    /// Either empty, meaning no obstacles at all, or one entry per cell with "MapObstacle" on
    /// blocked cells and "" elsewhere.
    /// </summary>
    public List<string> MapObstacles;
    public Color MapColor;
}

public static class Numbers
{
    public const int MapRows = 3;
    public const int MapCols = 4;

    public static readonly List<string> MapElements = new List<string>
    {
        "cats", "cups", "cars", "spoons", "gazelles", "books", "notebooks", "marbles", "tiger1", "pencils", "apples", "balloons"
    };
    public const string MapExtra = null;

    public static readonly List<string> MapSquares = new List<string>
    {
        "MapSquareWhite", "MapSquareWhite", "MapSquareWhite", "MapSquareWhite",
        "MapSquareWhite", "MapSquareWhite", "MapSquareWhite", "MapSquareWhite",
        "MapSquareWhite", "MapSquareWhite", "MapSquareWhite", "MapSquareWhite"
    };

    /// <summary>
    /// This list is empty rather than 12 blank strings, so code that reads obstacles by cell index
    /// must allow a list shorter than the cell count.
    /// </summary>
    public static readonly List<string> MapObstacles = new List<string>(); // empty

    public static readonly Color MapColor = new Color(0.95f, 0.3f, 0.3f);
}

public static class Shapes
{
    public const int MapRows = 3;
    public const int MapCols = 4;

    /// <summary>
    /// The "obstacle" element at index 6 lines up with the "MapObstacle" entry at index 6 of
    /// MapObstacles below.
    /// </summary>
    public static readonly List<string> MapElements = new List<string>
    {
        "biscuit", "ball", "chocolate", "hat", "scarf", "piano",
        "obstacle", "pants", "pizza", "lego", "pie", "popit"
    };
    public const string MapExtra = null;

    public static readonly List<string> MapSquares = new List<string>
    {
        "MapSquareWhite", "MapSquareWhite", "MapSquareWhite", "MapSquareWhite",
        "MapSquareWhite", "MapSquareWhite", "MapSquareWhite", "MapSquareWhite",
        "MapSquareWhite", "MapSquareWhite", "MapSquareWhite", "MapSquareWhite"
    };

    public static readonly List<string> MapObstacles = new List<string>
    {
        "", "", "", "", "", "", "MapObstacle", "", "", "", "", ""
    };

    public static readonly Color MapColor = new Color(0.38f, 0.67f, 0.87f);
}

public static class Senses
{
    public const int MapRows = 3;
    public const int MapCols = 4;

    /// <summary>
    /// Indices 4 and 6 hold "obstacle", matching the two "MapObstacle" entries at the same indices
    /// in MapObstacles.
    /// </summary>
    public static readonly List<string> MapElements = new List<string>
    {
        "nose", "fire", "drum", "eye",
        "obstacle", "tongue", "obstacle", "flower",
        "ear", "magnifier", "hand", "icecream"
    };
    public const string MapExtra = null;

    public static readonly List<string> MapSquares = new List<string>
    {
        "MapSquareYellow", "MapSquareBlue", "MapSquareBlue", "MapSquareYellow",
        "MapSquareBlue", "MapSquareYellow", "MapSquareYellow", "MapSquareBlue",
        "MapSquareYellow", "MapSquareBlue", "MapSquareYellow", "MapSquareBlue",
    };

    public static readonly List<string> MapObstacles = new List<string>
    {
        "", "" , "", "", "MapObstacle", "", "MapObstacle", "", "", "", "", ""
    };

    public static readonly Color MapColor = new Color(0.95f, 0.57f, 0.17f);
}

public static class City
{
    public const int MapRows = 3;
    public const int MapCols = 4;

    /// <summary>
    /// Empty strings are cells with no element; all 12 MapSquares entries are empty too, and this
    /// is the only layout with a MapExtra value.
    /// </summary>
    public static readonly List<string> MapElements = new List<string>
    {
        "hospital", "", "stadium", "park",
        "supermarket", "" , "", "",
        "school", "", "house", "",
    };
    public const string MapExtra = "road";

    public static readonly List<string> MapSquares = new List<string>
    {
        "", "", "", "",
        "", "", "", "",
        "", "", "", "",
    };

    public static readonly List<string> MapObstacles = new List<string>(); // empty

    public static readonly Color MapColor = new Color(0.48f, 0.7f, 0.27f);
}

public static class Zoo
{
    /// <summary>
    /// This is the only 4 × 5 layout, so its lists hold 20 entries each; only the first two
    /// MapSquares entries are non-empty.
    /// </summary>
    public const int MapRows = 4;
    public const int MapCols = 5;

    public static readonly List<string> MapElements = new List<string>
    {
        "trees1", "hippopotamus", "leaves1", "lions",
        "leaves2", "trees2", "rabbit", "", "leaves3",
        "bear", "elephants", "", "tigers",
        "icecreamcar", "bamboo1", "zoo", "giraffe", "",
        "bamboo2", "panda"
    };
    public const string MapExtra = null;

    public static readonly List<string> MapSquares = new List<string>
    {
        "MapSquareGreen2", "MapSquareGreen3", "", "", "", "",
        "", "", "", "", "", "", "", "",
        "", "", "", "", "", ""
    };

    public static readonly List<string> MapObstacles = new List<string>(); // empty

    public static readonly Color MapColor = new Color(0.78f, 0.88f, 0.66f);
}

}
