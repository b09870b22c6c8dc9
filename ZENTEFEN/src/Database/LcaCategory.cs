/*
 * Holds a category identified by a dot-separated catId and exposes its first three parts as
 * integers, which are recomputed by splitting catId on every read.
 */
namespace ZENTEFEN.Database
{
    public class LcaCategory
    {
        public string catId;
        public string name;
        public int level;

        public int id1
        {
            get
            {
                if (catId == null) return 0;
                var ids = catId.Split(new[] { '.' });
                // For catId "3.3.1", id1 is 3, id2 is 3 and id3 is 1. A part that is absent gives
                // 0, while an empty or non-numeric part makes int.Parse throw.
                return ids.Length > 0 ? int.Parse(ids[0].Trim()) : 0;
            }
        }

        public int id2
        {
            get
            {
                if (catId == null) return 0;
                var ids = catId.Split(new[] { '.' });
                return ids.Length > 1 ? int.Parse(ids[1].Trim()) : 0;
            }
        }

        public int id3
        {
            get
            {
                if (catId == null) return 0;
                var ids = catId.Split(new[] { '.' });
                return ids.Length > 2 ? int.Parse(ids[2].Trim()) : 0;
            }
        }

        public override string ToString()
        {
            return catId + " " + name;
        }
    }
}
