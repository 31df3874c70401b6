using System.Collections.Generic;

namespace DoubleRaschel
{
    public class Chainlink
    {
        public int index;
        public int autocalc;
        public List<Course> courseList = new List<Course>();

        /// <summary>
        /// The chain repeats down the fabric, so course i is wrapped into it from either end: with
        /// two courses, 2 gives course 0 and -1 gives course 1.
        /// </summary>
        public Course GetCourseClamp(int i)
        {
            i = i % courseList.Count;
            if (i < 0)
            {
                i += courseList.Count;
            }
            return courseList[i];
        }
    }

    public class Chainlinks
    {
        public int chainlinkCount;
        public int courseCount;
        public List<Chainlink> list_Chainlink = new List<Chainlink>();
    }
}
