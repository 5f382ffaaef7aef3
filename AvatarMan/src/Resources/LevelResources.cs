/*
 * Loads every level once from Content/Levels/Levels.xml into a static list and serves levels by
 * the current player's CurrentLevel. Each level element's first child lists enemies with "a,b"
 * Position and ';'-separated Path attributes, and its second child holds map rows as text whose
 * characters become cell codes. After a level is parsed, GenerateSlabs places slab entries on void
 * cells and outside the map, in a ring around walls and at random spots. GetCurrentLevel,
 * IncreaseCurrentLevel, GetLevelCount and GetLevelIndex read the list, so LoadMapsFromFile must
 * run first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using AvatarBoom.Screens;
using AvatarBoom.Input;
using GameGlobals;

namespace AvatarBoom.Resources
{
    /// <summary>
    /// Two SlabInfo objects are equal when line and column match, which List.Contains in
    /// GenerateSlabs uses to skip duplicates.
    /// </summary>
    public class SlabInfo : IEquatable<SlabInfo>
    {
        public int line;
        public int column;

        public SlabInfo(int line, int column)
        {
            this.line = line;
            this.column = column;
        }

        public bool Equals(SlabInfo other)
        {
            return line == other.line && column == other.column;
        }
    }

    public class EnemyInfo
    {
        public int gridX;
        public int gridY;
        /// <summary>
        /// Grid positions the enemy walks; the first point is its start cell.
        /// </summary>
        public Vector2[] path;

        public EnemyInfo(int gridX, int gridY, Vector2[] path)
        {
            this.gridX = gridX;
            this.gridY = gridY;
            this.path = path;
        }
    }

    // This class stores the necessary information to load a level
    public class Level
    {
        /// <summary>
        /// Cell codes: 1 for '#', -1 for '-', 2 for '«', 3 for '%', and 0 for every other
        /// character, including the start cell '@'.
        /// </summary>
        public int[,] map;
        public int lines;
        public int columns;
        public int initialAvatarX;
        public int initialAvatarY;
        /// <summary>
        /// Counts cells that are neither '#' nor '-', so '@', '«' and '%' cells are counted too.
        /// </summary>
        public int stepCount;
        public List<SlabInfo> slabInfos;
        public List<EnemyInfo> enemies;
        /// <summary>
        /// The two flags are set on the first level, in file order, that contains a '«' or a '%'
        /// cell respectively, since the tracking flags span the whole load.
        /// </summary>
        public bool firstSpeedTile;
        public bool firstFreeTile;

        public Level(int lines, int columns, List<EnemyInfo> enemies)
        {
            this.lines = lines;
            this.columns = columns;
            this.enemies = enemies;
            map = new int[lines, columns];
            stepCount = 0;
            slabInfos = new List<SlabInfo>();
        }
    }

    public class LevelResources
    {
        private static List<Level> levels = null;

        /// <summary>
        /// Adds a slab only at cells outside the map or with code -1; the bounds test comes first,
        /// so the map is never indexed out of range. Chance 0 returns at once; otherwise
        /// Random.Next(4) gives 0 to 3 and must not exceed chance, so chance 2 passes 3 times in 4.
        /// Chance -1 skips both the roll and the recursion. Example: a wall neighbour tried with
        /// chance 2 that gets a slab recurses with chance 0, so those calls return immediately and
        /// only one ring is filled.
        /// </summary>
        private static void GenerateSlabs(Level level, int line, int column, int chance)
        {
            if (chance == 0 || !(line < 0 || column < 0 || line >= level.lines || column >= level.columns ||
                level.map[line, column] == -1) || (chance != -1 && GameGlobals.Globals.Instance.Random.Next(4) > chance))
            {
                return;
            }
            SlabInfo slabInfo = new SlabInfo(line, column);
            // A cell already holding a slab is skipped, which also ends recursion through it.
            if (level.slabInfos.Contains(slabInfo))
            {
                return;
            }
            level.slabInfos.Add(slabInfo);
            if (chance != -1)
            {
                GenerateSlabs(level, line - 1, column - 1, chance - 2);
                GenerateSlabs(level, line, column - 1, chance - 2);
                GenerateSlabs(level, line + 1, column - 1, chance - 2);
                GenerateSlabs(level, line - 1, column + 1, chance - 2);
                GenerateSlabs(level, line, column + 1, chance - 2);
                GenerateSlabs(level, line + 1, column + 1, chance - 2);
                GenerateSlabs(level, line + 1, column, chance - 2);
                GenerateSlabs(level, line - 1, column, chance - 2);
            }
        }

        // Loads the levels available in xml from a given path
        public static void LoadMapsFromFile(BoomScreen screen)

        {
            // Levels load once; later calls return and keep the list already built.
            if (levels != null)
            {
                return;
            }

            // These flags span all levels, so only the first level with each tile type gets its
            // firstSpeedTile or firstFreeTile set.
            bool setAvatarSpeedRestore = true;
            bool setAvatarFreeRestore = true;

            levels = new List<Level>();
            // The path is relative to the process working directory.
            FileStream fileStream = File.Open("Content/Levels/Levels.xml", FileMode.Open, FileAccess.Read);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileStream);
            fileStream.Close();
            // Takes the top-level node at index 1, the one after the XML declaration when the file
            // has one, and treats each of its children as a level.
            XmlNode groups = doc.ChildNodes[1];
            foreach (XmlNode xmlLevel in groups.ChildNodes)
            {
                List<EnemyInfo> enemies = new List<EnemyInfo>();
                foreach (XmlNode xmlEnemy in xmlLevel.ChildNodes[0].ChildNodes)
                {
                    string enemyPosition = xmlEnemy.Attributes["Position"].Value;
                    // The number before the comma is gridY and the one after is gridX: "3,7" gives
                    // gridY 3 and gridX 7.
                    int gridX = Convert.ToInt32(enemyPosition.Substring(enemyPosition.IndexOf(",") + 1));
                    int gridY = Convert.ToInt32(enemyPosition.Substring(0, enemyPosition.IndexOf(",")));
                    string[] positions = xmlEnemy.Attributes["Path"].Value.Split(new char[] { ';' });
                    // One slot more than the listed points so the start cell comes first: a Path
                    // of "1,2;4,2" gives three points, the start, (2,1) and (2,4), each as
                    // Vector2(x, y).
                    Vector2[] path = new Vector2[positions.Length + 1];
                    path[0] = new Vector2(gridX, gridY);
                    for (int i = 1; i < path.Length; i++)
                    {
                        path[i] = new Vector2(Convert.ToInt32(positions[i - 1].Substring(positions[i - 1].IndexOf(",") + 1)),
                            Convert.ToInt32(positions[i - 1].Substring(0, positions[i - 1].IndexOf(","))));
                    }
                    enemies.Add(new EnemyInfo(gridX, gridY, path));
                }
                // Lines is the number of row nodes and columns is the text length of the row at
                // index 1, so the grid needs at least two rows and no row may be longer than that
                // one.
                Level level = new Level(xmlLevel.ChildNodes[1].ChildNodes.Count, xmlLevel.ChildNodes[1].ChildNodes[1].InnerText.Length, enemies);                

                int line = 0;
                string hStep;
                foreach (XmlNode row in xmlLevel.ChildNodes[1].ChildNodes)
                {
                    hStep = row.InnerText;
                    for (int i = 0; i < hStep.Length; i++)
                    {
                        if (hStep[i] != '#' && hStep[i] != '-')
                        {
                            level.stepCount++;
                        }
                        switch (hStep[i])
                        {
                            case '#':
                                level.map[line, i] = 1;
                                break;
                            case '-':
                                level.map[line, i] = -1;
                                break;
                            // The start cell keeps code 0, a normal floor, and only records the
                            // avatar position.
                            case '@':
                                level.initialAvatarX = i;
                                level.initialAvatarY = line;
                                break;
                            case '«':
                                level.map[line, i] = 2;
                                if (setAvatarSpeedRestore)
                                {
                                    setAvatarSpeedRestore = false;
                                    level.firstSpeedTile = true;
                                }
                                break;
                            case '%':
                                level.map[line, i] = 3;
                                if (setAvatarFreeRestore)
                                {
                                    setAvatarFreeRestore = false;
                                    level.firstFreeTile = true;
                                }
                                break;
                            default:
                                level.map[line, i] = 0;
                                break;
                        }
                    }
                    line++;
                }

                // Each wall cell tries all eight neighbours with chance 2, surrounding walls with
                // slabs where those neighbours are void or outside the map.
                for (int l = 0; l < level.lines; l++)
                {
                    for (int c = 0; c < level.columns; c++)
                    {
                        if (level.map[l, c] == 1)
                        {
                            GenerateSlabs(level, l - 1, c - 1, 2);
                            GenerateSlabs(level, l, c - 1, 2);
                            GenerateSlabs(level, l + 1, c - 1, 2);
                            GenerateSlabs(level, l - 1, c + 1, 2);
                            GenerateSlabs(level, l, c + 1, 2);
                            GenerateSlabs(level, l + 1, c + 1, 2);
                            GenerateSlabs(level, l + 1, c, 2);
                            GenerateSlabs(level, l - 1, c, 2);
                        }
                    }
                }

                // Makes lines*columns/2 random tries with chance -1 over a range reaching half the
                // map size past each edge: with 10 lines, Next(20) - 5 gives rows -5 to 14. Only
                // void or outside cells not already holding a slab are accepted.
                for (int i = 0; i < (level.lines * level.columns) / 2; i++)
                {
                    GenerateSlabs(level, GameGlobals.Globals.Instance.Random.Next(level.lines * 2) - level.lines/2, GameGlobals.Globals.Instance.Random.Next(level.columns * 2) - level.columns / 2, -1);
                }

                levels.Add(level);
            }
        }



        // Gets the current level to play
        public static Level GetCurrentLevel(BoomScreen screen)
        {
            // Falls back to a random level when there is no current player or the index is past
            // the last level.
            if (AvatarBoom.Data.GameData.CurrentPlayer != null && AvatarBoom.Data.GameData.CurrentPlayer.CurrentLevel < levels.Count)
            {
                return levels[AvatarBoom.Data.GameData.CurrentPlayer.CurrentLevel];
            }
            return levels[GameGlobals.Globals.Instance.Random.Next(levels.Count)];
        }

        // Increases the current level to play when the player finishes one level
        public static bool IncreaseCurrentLevel()
        {
            // Advances only when another level follows; on the last level it returns false and
            // leaves the index unchanged. It needs a current player.
            if (levels.Count > AvatarBoom.Data.GameData.CurrentPlayer.CurrentLevel + 1)
            {                
                AvatarBoom.Data.GameData.CurrentPlayer.CurrentLevel += 1;
                return true;
            }
            return false;
        }

        public static int GetLevelCount()
        {
            return levels.Count;
        }

        /// <summary>
        /// Returns -1 when the level is not in the list.
        /// </summary>
        public static int GetLevelIndex(Level level)
        {
            return levels.IndexOf(level);
        }
    }
}
