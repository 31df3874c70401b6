using System.Collections.Generic;
using System.Linq;

namespace DoubleRaschel
{
    public class Bar
    {
        public BarType type;
        public int xStart;
        /// <summary>
        /// Position of the bar's chain in Chainlinks.list_Chainlink.
        /// </summary>
        public int chainlink;
        public int count;
        public int index;
        public BarFace face;
        public List<Threading> threadingList = new List<Threading>();

        /// <summary>
        /// Any other string maps to FaceMax, so the bar lands in none of the guidebar's lists.
        /// </summary>
        public void SetBarFace(string value)
        {
            switch (value)
            {
                case "Front":
                    face = BarFace.FaceFront;
                    break;

                case "Pile":
                    face = BarFace.FacePile;
                    break;

                case "Back":
                    face = BarFace.FaceBack;
                    break;

                default:
                    face = BarFace.FaceMax;
                    break;
            }
        }
    }

    public class Guidebar
    {
        public int complete_needle_front;
        public int complete_needle_pile;
        public int complete_needle_back;

        public List<Bar> frontbarList = new List<Bar>();
        public List<Bar> pilebarList = new List<Bar>();
        public List<Bar> backbarList = new List<Bar>();

        public void OrderingBar()
        {
            frontbarList = frontbarList.OrderBy(bar => bar.index).ToList();
            pilebarList = pilebarList.OrderBy(bar => bar.index).ToList();
            backbarList = backbarList.OrderBy(bar => bar.index).ToList();
        }

        /// <summary>
        /// The bars drawn on a face, pile bars first: the front takes the first half of the pile
        /// bars, the back the rest.
        /// </summary>
        public List<Bar> GetDrawEntries(BarFace barFace)
        {
            int half = pilebarList.Count / 2;
            List<Bar> entries = new List<Bar>();
            if (barFace == BarFace.FaceFront)
            {
                entries.AddRange(pilebarList.GetRange(0, half));
                entries.AddRange(frontbarList);
            }
            else if (barFace == BarFace.FaceBack)
            {
                entries.AddRange(pilebarList.GetRange(half, pilebarList.Count - half));
                entries.AddRange(backbarList);
            }
            return entries;
        }

        public Bar GetDrawEntry(BarFace barFace, int entryIndex)
        {
            List<Bar> entries = GetDrawEntries(barFace);
            return entryIndex < entries.Count ? entries[entryIndex] : null;
        }
    }
}
