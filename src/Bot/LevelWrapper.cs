/*
 * Field-based copy of a Level whose start direction is kept as the enum's name string.
 * ApplyMapDefaults fills the map-related values the level left unset from a shared MapData.
 */
using System;
using System.Collections.Generic;
using Levels.Maps;
using UnityEngine;

namespace Bot
{
    [Serializable]
    public class LevelWrapper 
    {
        public string LevelName;
        public string MapName;
        public int MapRows;
        public int MapCols;
        public bool DragRobot;
        public int StartRow;
        public int StartCol;
        public string StartDir;
        public int EndRow;
        public int EndCol;
        public List<string> Desc;
        public List<string> MapElements;
        public List<string> MapSquares;
        public List<string> MapObstacles;
        public List<string> MapStopovers;
        public string MapExtra;
        public Color MapColor;

        /// <summary>
        /// Only zero sizes, null or empty lists, null or empty extra text and a default colour are
        /// replaced. For example, MapRows 0 with map rows 8 becomes 8, while MapRows 5 stays 5. A
        /// colour that really is (0,0,0,0) counts as unset and is overwritten. Lists are assigned
        /// by reference, so they are shared with mapData. Start, end, description and stopovers are
        /// never changed here.
        /// </summary>
        public void ApplyMapDefaults(MapData mapData) {
            if (this.MapRows == 0) this.MapRows = mapData.MapRows;
            if (this.MapCols == 0) this.MapCols = mapData.MapCols;
            if (this.MapElements == null || this.MapElements.Count == 0) this.MapElements = mapData.MapElements;
            if (this.MapSquares == null || this.MapSquares.Count == 0) this.MapSquares = mapData.MapSquares;
            if (this.MapObstacles == null || this.MapObstacles.Count == 0) this.MapObstacles = mapData.MapObstacles;
            if (string.IsNullOrEmpty(this.MapExtra)) this.MapExtra = mapData.MapExtra;
            if (this.MapColor == default) this.MapColor = mapData.MapColor;
        }

        public LevelWrapper(Level level)
        {
            this.LevelName = level.LevelName;
            this.MapRows = level.MapRows;
            this.MapCols = level.MapCols;
            this.DragRobot = level.DragRobot;
            this.StartRow = level.StartRow;
            this.StartCol = level.StartCol;
            // ToString on the enum gives its member name, for example the name of the start
            // direction, not its numeric value.
            this.StartDir = level.StartDir.ToString();
            this.EndRow = level.EndRow;
            this.EndCol = level.EndCol;
            // The lists are assigned by reference, so this wrapper and the source Level share the
            // same list objects.
            this.Desc = level.Desc;
            this.MapElements = level.MapElements;
            this.MapSquares = level.MapSquares;
            this.MapObstacles = level.MapObstacles;
            this.MapStopovers = level.MapStopovers;
            this.MapExtra = level.MapExtra;
            this.MapColor = level.MapColor;
        }
    }
}
