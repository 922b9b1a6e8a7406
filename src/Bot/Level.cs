/*
 * Plain data description of one level: grid size, whether the robot is draggable, start cell and
 * direction, end cell, description lines, string lists for map contents, extra map text and a
 * colour, all held as auto-properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bot
{
    [Serializable]
    public class Level
    {
        public string LevelName { get; set; }
        public int MapRows { get; set; }
        public int MapCols { get; set; }
        public bool DragRobot { get; set; }
        public int StartRow { get; set; }
        public int StartCol { get; set; }
        public Direction StartDir { get; set; }
        public int EndRow { get; set; }
        public int EndCol { get; set; }
        public List<string> Desc { get; set; }
        public List<string> MapElements { get; set; }
        public List<string> MapSquares { get; set; }
        public List<string> MapObstacles { get; set; }
        public List<string> MapStopovers { get; set; }
        public string MapExtra { get; set; }
        public Color MapColor { get; set; }
    }
}
