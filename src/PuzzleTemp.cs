/*
 * Loads a puzzle definition from a title-container text file: a name line, a theme line, a size
 * line, then one line per grid row where 'o' marks a filled cell, stored as grid[x, y]. It also
 * keeps the passed best result and location data, and derives a target solve time from the size.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace Picbox
{
    public class PuzzleTemp
    {
        public int puzzleNumber;
        public string gridName;
        public string gridTheme;
        public int gridSize;
        public bool[,] grid;
        public ResultsData best;
        public TimeSpan targetTime;
        public String puzzleType;
        public string directoryLoc;

        public PuzzleTemp(string gridToLoad, int puzzleNumberIn, string puzzleTypeIn, string directoryLocIn, ResultsData bestIn)
        {
            best = bestIn;

            directoryLoc = directoryLocIn;
            puzzleType = puzzleTypeIn;
            puzzleNumber = puzzleNumberIn;

            using (StreamReader sReader = new StreamReader(TitleContainer.OpenStream(gridToLoad)))
            {
                //Title
                gridName = sReader.ReadLine();

                gridTheme = sReader.ReadLine();

                //GridSize
                gridSize = int.Parse(sReader.ReadLine());

                grid = new bool[gridSize, gridSize];
                // Reads one row ahead: after row y is filled, the next line is fetched, and a null
                // line at end of file leaves chars unchanged. Each row line needs at least
                // gridSize characters.
                char[] chars = sReader.ReadLine().ToCharArray();
                for (int y = 0; y < gridSize; y++)
                {
                    for (int x = 0; x < gridSize; x++)
                    {
                        if (chars[x] == 'o')
                            grid[x, y] = true;
                        else
                            grid[x, y] = false;
                    }
                    //Load next line while we're still in the loop
                    string line = sReader.ReadLine();
                    if (line != null)
                        chars = line.ToCharArray();
                }
            }
            // Integer division gives 3 minutes per whole 5 cells of size: 10 gives 6 minutes, 15
            // gives 9, and 7 gives 3.
            int minuteTarget = (gridSize / 5) * 3;
            targetTime = new TimeSpan(0, minuteTarget, 0);
        }



    }
}
