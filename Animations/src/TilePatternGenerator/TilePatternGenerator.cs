/*
 * Builds one sample island for every distinct 8-neighbour land pattern and logs each pattern as a
 * 3x3 text grid. Each byte value is first normalised so that a corner bit survives only when both
 * of its adjacent edge bits are set. It is then kept only if none of its quarter-turn rotations is
 * already listed. OnEnable then clears existing child islands and creates one island per kept
 * pattern, laid out in rows of four.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TilePatternGenerator
{
    public class TilePatternGenerator : MonoBehaviour
    {
        public PiecePrefabs prefabs;

        private static string FILLED = "█";

        private static string EMPTY = "░";

        private void OnEnable()
        {
            List<int> patterns = new List<int>();
            for (int i = 0; i < 256; i++)
            {
                int pattern = i;
                // Bit 1 is the top-right corner between edge bits 0 and 2, as Print lays them out;
                // the next three checks treat corners 3, 5 and 7 the same way. E.g. i = 2 reduces
                // to 0, which is already listed, so it is skipped.
                if ((pattern & 2) != 0 && (pattern & 7) != 7)
                {
                    pattern -= 2;
                }
                if ((pattern & 8) != 0 && (pattern & 0x1C) != 28)
                {
                    pattern -= 8;
                }
                if ((pattern & 0x20) != 0 && (pattern & 0x70) != 112)
                {
                    pattern -= 32;
                }
                if ((pattern & 0x80) != 0 && (pattern & 0xC1) != 193)
                {
                    pattern -= 128;
                }
                // Only rotations are compared, so a pattern and its mirror image can both be kept.
                if (!patterns.Contains(pattern) && !patterns.Contains(Rotate(pattern, 1)) && !patterns.Contains(Rotate(pattern, 2)) && !patterns.Contains(Rotate(pattern, 3)))
                {
                    patterns.Add(pattern);
                }
            }
            foreach (int pattern in patterns)
            {
                Debug.Log(string.Format("{0}\n{1}", Print(pattern), pattern));
            }
            // The child list is taken before any new island exists, and Destroy takes effect at
            // the end of the frame, so only earlier islands are removed.
            foreach (Island island in GetComponentsInChildren<Island>())
            {
                Object.Destroy(island.gameObject);
            }
            for (int j = 0; j < patterns.Count; j++)
            {
                GenerateIsland(patterns[j], j);
            }
        }

        private void GenerateIsland(int pattern, int index)
        {
            Island island = Object.Instantiate(prefabs.island, base.transform);
            island.name = pattern.ToString();
            Piece piece = island.board.CreatePiece<Piece>(prefabs.GetPrefabForType(PieceType.Land), Vector3i.zero, Vector3i.north);
            piece.name = "middle";
            island.board.AddPiece(piece);
            for (int i = 0; i < 8; i++)
            {
                if ((pattern & (1 << i)) != 0)
                {
                    island.board.AddPiece(island.board.CreatePiece<Piece>(prefabs.GetPrefabForType(PieceType.Land), Vector3i.compass[i], Vector3i.north));
                }
            }
            island.Redraw();
            // Islands sit 4 units apart: index 5 lands 4 right and 4 back.
            island.transform.position = Vector3.right * 4f * (index % 4) + Vector3.back * 4f * (index / 4);
        }

        private static int Rotate(int pattern, int rotations)
        {
            for (int i = 0; i < rotations; i++)
            {
                // Rotates the 8 bits left by two, one quarter turn of the grid; e.g. bit 0 (top)
                // becomes bit 2 (right), and bit 7 wraps round to bit 1.
                pattern = ((pattern & 0xC0) >> 6) + ((pattern & 0x3F) << 2);
            }
            return pattern;
        }

        private static string Print(int pattern)
        {
            return PrintBit(pattern, 7) + PrintBit(pattern, 0) + PrintBit(pattern, 1) + "\n" + PrintBit(pattern, 6) + FILLED + PrintBit(pattern, 2) + "\n" + PrintBit(pattern, 5) + PrintBit(pattern, 4) + PrintBit(pattern, 3);
        }

        private static string PrintBit(int pattern, int index)
        {
            if ((pattern & (1 << index)) != 0)
            {
                return FILLED;
            }
            return EMPTY;
        }
    }
}
