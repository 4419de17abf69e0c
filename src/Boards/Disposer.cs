/*
 * Tracks stones on a square byte grid held in Board and mirrors them as Pebble scene objects kept
 * in Mother.PebbleObjects, keyed by move order. Start creates pieces from prefabs ahead of play.
 * SetPebble handles each move: it writes the colour into Board and positions that move's piece. It
 * then removes any neighbouring groups left without liberties, and after that the placed group
 * itself if it has none. Liberty tests and removals are scanline flood fills over a visited array
 * sized Count*Count and indexed y*Count+x, while Board is indexed [x,y]. BlockCursor is called
 * separately with a move order and marks with 3 the empty cells the other side may not play next;
 * liberty tests treat those cells like empty points.
 */
using UnityEngine;
using Veltafen.Client.HandTalk.Managers;
using Veltafen.Client.HandTalk.Models;
using UniLinq;

namespace Veltafen.Client.HandTalk.Boards
{
    public class Disposer : MonoBehaviour
    {
        internal Mother Mother { get; set; }
        /// <summary>
        /// Cell values: 0 is empty, 1 and 2 are the two stone colours (the byte cast of
        /// PebbleColor), and 3 is an empty cell marked unplayable by BlockCursor.
        /// </summary>
        internal byte[,] Board { get; set; }
        /// <summary>
        /// Board side length; every visited array below holds Count*Count cells.
        /// </summary>
        private int Count { get { return Mother.COL_COUNT; } }

        private void Start()
        {
            GameObject pebble = null;
            Pebble type = null;

            string blackPebblePath;
            string whitePebblePath;
            // setPebbleObject builds the same paths by appending "_2d" in reference mode, so both
            // places must stay in step.
            if (Mother.IsReferenceMode)
            {
                blackPebblePath = "Prefabs/Game/pebble_b_2d";
                whitePebblePath = "Prefabs/Game/pebble_w_2d";
            }
            else
            {
                blackPebblePath = "Prefabs/Game/pebble_b";
                whitePebblePath = "Prefabs/Game/pebble_w";
            }

            // Each pass creates two pieces because ++i also advances i inside the body. i=1 makes
            // black 001 and white 002, the next pass starts at 3, and the pass at 361 makes 361
            // and 362. Odd keys are black, even keys are white, 362 pieces in all.
            for (int i=1; i<=361; i++)
            {
                createPebbleInstance(pebble, type, blackPebblePath, i);
                createPebbleInstance(pebble, type, whitePebblePath, ++i);
            }
        }
        /// <summary>
        /// Opponent groups are tested before the placed stone's own group. A move that captures
        /// therefore frees its liberties first and is not then taken as having none. The fixed
        /// bound 18 is the last index of a 19-wide row.
        /// </summary>
        private void checkDeadStone(Sequence sequence, bool PlaySoundForDeadStone)
        {
            byte color;
            // color is the mover's opponent: Black maps to 2 and White to 1. Any other colour ends
            // the call without checks.
            if (sequence.Color == PebbleColor.Black)
            {
                color = 2;
            }
            else if (sequence.Color == PebbleColor.White)
            {
                color = 1;
            }
            else
            {
                return;
            }

            // Each neighbour gets its own fresh visited array, so a group touching the stone on
            // two sides is tested twice. The second test finds those cells already set to 0 and
            // reports them open, so nothing is removed twice.
            if (sequence.CoorX > 0 && isDeadStone(sequence.CoorX - 1, sequence.CoorY, color))
            {
                removeDeadStones(sequence.Order, sequence.CoorX - 1, sequence.CoorY, color, PlaySoundForDeadStone);
            }

            if (sequence.CoorX < 18 && isDeadStone(sequence.CoorX + 1, sequence.CoorY, color))
            {
                removeDeadStones(sequence.Order, sequence.CoorX + 1, sequence.CoorY, color, PlaySoundForDeadStone);
            }

            if (sequence.CoorY > 0 && isDeadStone(sequence.CoorX, sequence.CoorY - 1, color))
            {
                removeDeadStones(sequence.Order, sequence.CoorX, sequence.CoorY - 1, color, PlaySoundForDeadStone);
            }

            if (sequence.CoorY < 18 && isDeadStone(sequence.CoorX, sequence.CoorY + 1, color))
            {
                removeDeadStones(sequence.Order, sequence.CoorX, sequence.CoorY + 1, color, PlaySoundForDeadStone);
            }

            if (isDeadStone(sequence.CoorX, sequence.CoorY, (byte) sequence.Color))
            {
                removeDeadStones(sequence.Order, sequence.CoorX, sequence.CoorY, (byte) sequence.Color, PlaySoundForDeadStone);
                Mother.VisibleEdge(false);
            }
        }
        private bool isDeadStone(int x, int y, byte color)
        {
            byte[] checkBoard = new byte[Count * Count];
            bool isDeadStone = isClosed(x, y, color, checkBoard);
            checkBoard = null;

            return isDeadStone;
        }
        private void removeDeadStones(int order, int x, int y, byte color, bool playSound)
        {
            byte[] checkBoard = new byte[Count * Count];

            removeStones(order, x, y, color, checkBoard, playSound);
            checkBoard = null;
        }
        /// <summary>
        /// Returns true when the group of color that contains (x,y) touches no cell valued 0 or 3;
        /// a stone of the other colour counts as a wall. It scans row y left and right from the
        /// start cell until it meets a non-matching or visited cell. It then recurses into the
        /// unvisited cells above and below that run and returns false at the first liberty it
        /// meets.
        /// </summary>
        private bool isClosed(int x, int y, byte color, byte[] checkBoard)
        {
            if (Board[x, y] == 0 || Board[x, y] == 3)
            {
                return false;
            }
            else if (Board[x, y] != color)
            {
                return true;
            }
            else
            {
                // Marking the cell before scanning stops the scans and the recursion from
                // re-entering it.
                checkBoard[y * Count + x] = 1;
            }

            // 상단 가로방향요소 조사 
            int startX = x - 1;
            for (; startX >= 0 && checkBoard[y * Count + startX] != 1; startX--)
            {
                checkBoard[y * Count + startX] = 1;

                if (Board[startX, y] == 0 || Board[startX, y] == 3)
                {
                    return false;
                }
                else if (Board[startX, y] != color)
                {
                    break;
                }
            }

            // Puts startX back on the leftmost group cell of the run, whether the scan stopped at
            // -1, at a visited cell or at an opposing stone. The vertical pass then covers only
            // the run.
            startX++;

            // 하단 가로방향요소 조사 
            int endX = x + 1;
            for (; endX < Count && checkBoard[y * Count + endX] != 1; endX++)
            {
                checkBoard[y * Count + endX] = 1;

                if (Board[endX, y] == 0 || Board[endX, y] == 3)
                {
                    return false;
                }
                else if (Board[endX, y] != color)
                {
                    break;
                }
            }

            endX--;

            // Example: a run from x=3 to x=5 on row 4 tests the unvisited cells (3..5, 3) and
            // (3..5, 5). A single open branch anywhere makes the whole group alive.
            for (int i = startX; i <= endX; i++)
            {
                // 상단 세로방향 요소 조사 
                if (y > 0 && checkBoard[(y - 1) * Count + i] != 1 && (!isClosed(i, y - 1, color, checkBoard)))
                {
                    return false;
                }

                // 하단 세로방향 요소 조사 
                if (y < Count - 1 && checkBoard[(y + 1) * Count + i] != 1 && (!isClosed(i, y + 1, color, checkBoard)))
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Uses the same scanline fill as isClosed, but sets every group cell it reaches to 0 and
        /// retires its piece through removePebbleObject. The call ends when the start cell is not
        /// color, which is how the vertical recursion stops at empty cells and other colours.
        /// </summary>
        private void removeStones(int order, int x, int y, byte color, byte[] checkBoard, bool playSound)
        {
            if (Board[x, y] != color)
            {
                return;
            }

            Board[x, y] = 0;

            removePebbleObject(order, x, y, color, playSound);

            checkBoard[y * Count + x] = 1;

            int startX = x - 1;
            for (; startX >= 0 && checkBoard[y * Count + startX] != 1; startX--)
            {
                checkBoard[y * Count + startX] = 1;

                if (Board[startX, y] != color)
                {
                    break;
                }
                else
                {
                    Board[startX, y] = 0;

                    removePebbleObject(order, startX, y, color, playSound);
                }
            }

            startX++;

            int endX = x + 1;
            for (; endX < Count && checkBoard[y * Count + endX] != 1; endX++)
            {
                checkBoard[y * Count + endX] = 1;

                if (Board[endX, y] != color)
                {
                    break;
                }
                else
                {
                    Board[endX, y] = 0;

                    removePebbleObject(order, endX, y, color, playSound);
                }
            }

            endX--;

            for (int i = startX; i <= endX; i++)
            {
                if (y > 0 && checkBoard[(y - 1) * Count + i] != 1)
                {
                    removeStones(order, i, y - 1, color, checkBoard, playSound);
                }

                if (y < Count - 1 && checkBoard[(y + 1) * Count + i] != 1)
                {
                    removeStones(order, i, y + 1, color, checkBoard, playSound);
                }
            }
        }

        /// <summary>
        /// Recomputes the unplayable marks for the reply to move order. Every 3 is reset to 0
        /// first, so order 0, a null PebbleObjects or an unplaced piece leaves the board with no
        /// marks at all.
        /// </summary>
        public void BlockCursor(int order)
        {
            int current = order;

            for (int i = 0; i < Count; i++)
            {
                for (int j = 0; j < Count; j++)
                {
                    if (Board[i, j] == 3)
                    {
                        Board[i, j] = 0;
                    }
                }
            }

            if (current == 0)
            {
                return;
            }
            else if (Mother.PebbleObjects != null)
            {
                Pebble pebble = Mother.PebbleObjects[current];
                if (pebble != null && pebble.IsPlaced)
                {
                    // Pieces captured by this move, since removePebbleObject stores the capturing
                    // order in DeadOrder.
                    var storage = Mother.PebbleObjects.Where(a => a.Key < current && a.Value.DeadOrder == current);
                    for (int i = 0; i < Count; i++)
                    {
                        for (int j = 0; j < Count; j = j + 1)
                        {
                            if (Board[i, j] == 0)
                            {
                                // The captured stone's Sequence is passed only when this move
                                // captured exactly one piece; with zero or several captures no
                                // cell is excepted. The query is enumerated again for each empty
                                // cell. isBlockSpace leaves a trial stone in the cell, and the
                                // assignments below overwrite it with 3 or 0.
                                if (isBlockSpace(i, j, (byte) pebble.CurrentSequence.Color, storage.Count() != 1 ? null : storage.First().Value.CurrentSequence))
                                {
                                    Board[i, j] = 3;
                                }
                                else
                                {
                                    Board[i, j] = 0;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Plays a trial stone of color's opponent at (x,y) and reports whether that reply is
        /// forbidden. If the trial stone has no liberty, the adjacent groups of color it would
        /// leave dead are counted, once per side. With none, the reply is self-capture and is
        /// blocked. With exactly one, it is blocked only on the cell of the single stone the last
        /// move captured, which is an immediate recapture. Two or more, or a trial stone with
        /// liberties, are allowed.
        /// </summary>
        private bool isBlockSpace(int x, int y, byte color, Sequence exception)
        {
            byte settingColor;
            if (color == 1)
            {
                settingColor = 2;
            }
            else if (color == 2)
            {
                settingColor = 1;
            }
            else
            {
                return false;
            }

            // The trial stone is not removed here. BlockCursor overwrites the cell afterwards; any
            // other caller would leave the stone on Board.
            Board[x, y] = settingColor;
            if (isDeadStone(x, y, settingColor))
            {
                int count = 0;

                if (x > 0 && Board[x - 1, y] == color && isDeadStone(x - 1, y, color))
                {
                    count++;
                }

                if (x < Count - 1 && Board[x + 1, y] == color && isDeadStone(x + 1, y, color))
                {
                    count++;
                }

                if (y > 0 && Board[x, y - 1] == color && isDeadStone(x, y - 1, color))
                {
                    count++;
                }

                if (y < Count - 1 && Board[x, y + 1] == color && isDeadStone(x, y + 1, color))
                {
                    count++;
                }

                if (count == 1)
                {
                    if (exception != null && x == exception.CoorX && y == exception.CoorY)
                    {
                        return true;
                    }

                    return false;
                }

                if (count > 0)
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        // 사운드 처리를 전송받은 인자에 따라 분류함 
        internal void SetPebble(Sequence sequence, bool isFromRecord, bool PlaySoundForDeadstone, bool isRetryForwardStep)
        {
            // Board is written first because the capture checks in checkDeadStone read it,
            // including the new stone's own cell.
            Board[sequence.CoorX, sequence.CoorY] = (byte) sequence.Color;

            setPebbleObject(sequence, isFromRecord, isRetryForwardStep);
            checkDeadStone(sequence, PlaySoundForDeadstone);
        }
        /// <summary>
        /// The pebble and type arguments are replaced before use, so only path and index matter.
        /// The object name is the index padded to three digits; for example, 7 gives "007".
        /// </summary>
        private void createPebbleInstance(GameObject pebble, Pebble type, string path, int index)
        {
            pebble = (GameObject)Instantiate(Resources.Load(path));
            pebble.name = string.Format("{0:000}", index); // 객체 이름 설정

            pebble.transform.parent = gameObject.transform; // 부모객체 지정
            type = pebble.GetComponent<Pebble>(); // 돌 스크립트 가져오기
            type.Setting(type.StartLocation); // 돌 Setting처리

            Mother.PebbleObjects.Add(index, type); // 돌 객체를 배열에 넣기
        }
        /// <summary>
        /// Finds the placed, not yet captured piece at (x,y) and records the capturing order in
        /// DeadOrder for BlockCursor. It then bumps the taken counter for its colour and plays its
        /// death. It reports (order, x, y) through DeadNotify only when sound is requested and a
        /// handler is set.
        /// </summary>
        private void removePebbleObject(int order, int x, int y, byte color, bool playSound)
        {
            int vx = x;
            int vy = y;
            // DeadOrder == 0 skips pieces already captured earlier, so each piece is counted and
            // killed once.
            var pebble = Mother.PebbleObjects.Values.FirstOrDefault(a => a.DeadOrder == 0 && a.IsPlaced && a.CurrentSequence.CoorX == vx && a.CurrentSequence.CoorY == vy);
            if (pebble != null)
            {
                pebble.DeadOrder = order;
                if (color == 1)
                {
                    // Stones of value 1 (black) are counted in BCountOfTaken, and all other values
                    // (white) in WCountOfTaken.
                    Mother.BCountOfTaken++;
                }
                else
                {
                    Mother.WCountOfTaken++;
                }
                pebble.Dying();
                if (playSound && Mother.DeadNotify != null)
                {
                    Mother.DeadNotify(order, vx, vy);
                }
            }
        }
        /// <summary>
        /// Reuses the piece created for param.Order, or creates one of the move's colour for a
        /// later order. The position comes from Mother.Coordinates at the move's cell, with z set
        /// to 0.
        /// </summary>
        private void setPebbleObject(Sequence param, bool isFromRecord, bool isRetryForwardStep)
        {
            // Pieces exist for each order made in Start. Only an order not yet in PebbleObjects
            // gets a new one, so Add never sees a duplicate key.
            if (!Mother.PebbleObjects.ContainsKey(param.Order))
            {
                GameObject pebble = null;
                Pebble type = null;

                string path = (param.Color == PebbleColor.White) ? "Prefabs/Game/pebble_w" : "Prefabs/Game/pebble_b";
                if (Mother.IsReferenceMode)
                {
                    path += "_2d";
                }
                createPebbleInstance(pebble, type, path, param.Order);
            }

            Pebble p = Mother.PebbleObjects[param.Order];
            p.Init(param);

            Vector2 coorPebble = Mother.Coordinates[p.CurrentSequence.CoorX, p.CurrentSequence.CoorY];
            Vector3 position = new Vector3(coorPebble.x, coorPebble.y, 0);

            // Moves from a record go through SettingDynamic with placementEffect as the callback.
            // Other moves are placed directly with Setting.
            if (isFromRecord)
            {
                p.SettingDynamic(position, placementEffect);
            }
            else
            {
                p.Setting(position);
            }

            // Only for a retry forward step does this start Mother.MoveEdge as a coroutine at the
            // piece's coordinates and call VisiblePebbleNumber.
            if (isRetryForwardStep)
            {
                StartCoroutine(Mother.MoveEdge(coorPebble, isFromRecord));
                Mother.VisiblePebbleNumber();
            }
        }    
        /// <summary>
        /// Callback handed to SettingDynamic: it plays a tick sound, and it also vibrates the
        /// device when the current setting allows it.
        /// </summary>
        private void placementEffect()
        {
            Mother.EftSound.Play(EffectKind.Tick, 0);

            if (GameMng.Instance.currentSetting.IsVibrateEffect)
            {
                DeviceMng.Device.Vibrate(50, 0.3f);
            }
        }
    }
}
