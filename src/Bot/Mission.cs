/*
 * Serializable mission record holding a name, an id, an active flag, its levels and a Stars list
 * of integers. The setters can only be used from derived types or the same assembly.
 */
using System;
using System.Collections.Generic;

namespace Bot
{
    [Serializable]
    public class Mission
    {
        public string MissionName { get; protected internal set; }
        public string MissionId { get; protected internal set; }
        public bool IsActive { get; protected internal set; }
        public List<Level> LevelsList { get; protected internal set; }
        public List<int> Stars { get; protected internal set; }
    }
}
