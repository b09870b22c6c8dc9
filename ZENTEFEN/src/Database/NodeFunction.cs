/*
 * Represents a piecewise-linear curve as x-to-y nodes that a SortedList keeps in ascending x
 * order. GetValue is the core: it returns node values exactly, interpolates between neighbouring
 * nodes and extrapolates from the two outermost nodes, and every other operation builds on it. The
 * + and - operators, NextIntersect and Intersects all work on the union of both curves' x values,
 * so their results can carry nodes from either curve. Stretch and Shrink remap this curve's x axis
 * through another NodeFunction.
 */
namespace ZENTEFEN.Database
{
    public class NodeFunction
    {
        /// <summary>
        /// Public and directly mutable; keys are unique, so each x holds exactly one y.
        /// </summary>
        public System.Collections.Generic.SortedList<double, double> points = new System.Collections.Generic.SortedList<double, double>();

        /// <summary>
        /// Assigning to an existing x replaces its y instead of adding a second node.
        /// </summary>
        public void AddPoint(double x, double y)
        {
            points[x] = y;
        }

        public void RemovePoint(double x)
        {
            points.Remove(x);
        }

        /// <summary>
        /// Exact node lookup only: an x that is not a node makes the SortedList indexer throw
        /// KeyNotFoundException, so use GetValue for values between nodes.
        /// </summary>
        public double GetNodeValue(double x)
        {
            return points[x];
        }

        /// <summary>
        /// The result has a node at every x of either operand, each valued by GetValue on both
        /// curves, so outside its range a curve is extrapolated. Example: {0:0, 2:2} + {1:5} gives
        /// {0:5, 1:6, 2:7}, with the single-node curve acting as the constant 5. A shared x is
        /// computed in both loops with the same value and simply overwritten.
        /// </summary>
        public static NodeFunction operator + (NodeFunction curve1, NodeFunction curve2)
        {
            NodeFunction res = new NodeFunction();

            foreach (double x in curve1.points.Keys)
            {
                res.AddPoint(x, curve1.GetValue(x) + curve2.GetValue(x));
            }

            foreach (double x in curve2.points.Keys)
            {
                res.AddPoint(x, curve1.GetValue(x) + curve2.GetValue(x));
            }

            return res;
        }

        /// <summary>
        /// Same union construction as +, with curve2 subtracted from curve1.
        /// </summary>
        public static NodeFunction operator - (NodeFunction curve1, NodeFunction curve2)    
        {
            NodeFunction res = new NodeFunction();

            foreach (double x in curve1.points.Keys)
            {
                res.AddPoint(x, curve1.GetValue(x) - curve2.GetValue(x));
            }

            foreach (double x in curve2.points.Keys)
            {
                res.AddPoint(x, curve1.GetValue(x) - curve2.GetValue(x));
            }

            return res;
        }

        /// <summary>
        /// returns the y-value for the given x
        /// </summary>
        /// <param name="xValue"></param>
        /// <returns></returns>
        public double GetValue(double xValue)
        {
            // extrapolation case
            if (points.Count < 2)
            {
                // With no nodes the curve is 0 everywhere; with one node it is constant at that
                // node's y.
                if (points.Count == 0)
                {
                    return 0.0;
                }
                return points.Values[0];
            }

            // interpolation case
            double x1 = System.Double.MinValue;
            double x2 = System.Double.MaxValue;

            // A single pass finds the nearest node below xValue (x1) and the nearest above it
            // (x2); an exact node match returns at once.
            foreach (double x in points.Keys)
            {
                if (x == xValue)
                    return this.GetNodeValue(xValue);
                else if (x < xValue)
                    x1 = System.Math.Max(x1, x);
                else if (x > xValue)
                    x2 = System.Math.Min(x2, x);
            }
            // If xValue lies left of all nodes, the value is extrapolated along the first two
            // nodes; the next branch does the same on the right with the last two. Example: nodes
            // {0:0, 10:100} give GetValue(5) = 50 and GetValue(-5) = 0 + 100*(-5)/10 = -50.
            if (x1 == double.MinValue)
            {
                x1 = x2;
                x2 = points.Keys[points.Keys.IndexOf(x2) + 1];
            }
            else if (x2 == double.MaxValue)
            {
                x2 = x1;
                x1 = points.Keys[points.Keys.IndexOf(x1) - 1];
            }
            return points[x1] + (points[x2] - points[x1]) * (xValue - x1) / (x2 - x1);
        }

        /// <summary>
        /// Merges both curves' x values into one sorted list without duplicates. The larger key set
        /// is copied whole and only the smaller one is checked with Contains, and the search itself
        /// runs in the overload below.
        /// </summary>
        public double NextIntersect(NodeFunction curve, double xStart)
        {
            // avoid 2 Enumeraitons; speed up search
            System.Collections.Generic.List<double> xList = new System.Collections.Generic.List<double>();
            System.Collections.Generic.IList<double> xList2;
            if (this.points.Count < curve.points.Count)
            {
                xList.AddRange(curve.points.Keys);
                xList2 = this.points.Keys;
            }
            else
            {
                xList.AddRange(this.points.Keys);
                xList2 = curve.points.Keys;
            }
            foreach (double x in xList2)
            {
                if (!xList.Contains(x))
                {
                    xList.Add(x);
                }
            }
            xList.Sort();
            return this.NextIntersect(curve, xStart, xList);
        }

        /// <summary>
        /// Searches from xStart for the next x where the curves cross. If xStart is in xList, the
        /// scan begins at that node. Otherwise it begins at the node just before xStart, or NaN is
        /// returned when xStart lies beyond the last value.
        /// </summary>
        public double NextIntersect(NodeFunction curve, double xStart, System.Collections.Generic.List<double> xList)
        {
            // search for intervall
            int nextIndex = 0;

            if (xList.Contains(xStart))
            {
                // shortcut
                nextIndex = xList.IndexOf(xStart) + 1;
            }
            else
            {
                while (nextIndex < xList.Count && xList[nextIndex] < xStart)
                {
                    nextIndex++;
                }
                if (nextIndex >= xList.Count)
                {
                    return double.NaN;
                }
            }

            if (nextIndex > 0)
            {
                nextIndex--;
            }

            // search break over inside a intervall
            while (nextIndex < xList.Count)
            {
                // compare values at start of Intervall
                double x = xList[nextIndex];
                double y1 = this.GetValue(x);
                double y2 = curve.GetValue(x);

                // Equal values at a node count only if the curves change sides across it, judged
                // by the neighbouring values, or at x-1 and x+1 past either end of the list. A
                // mere touch is skipped; on a real crossing the loop breaks and the node itself is
                // returned.
                if (y1 == y2)
                {
                    // get previously x and y

                    double x1;
                    if (nextIndex > 0)
                    {
                        x1 = xList[nextIndex - 1];
                    }
                    else
                    {
                        x1 = xList[0] - 1; 
                    }

                    // get next x and y
                    double x2;
                    if (nextIndex < xList.Count - 1)
                    {
                        x2 = xList[nextIndex + 1];
                    }
                    else // nextIndex point at last element
                    {
                        x2 = xList[nextIndex] + 1;
                    }
                    double y1prev = this.GetValue(x1);
                    double y2prev = curve.GetValue(x1);
                    double y1next = this.GetValue(x2);
                    double y2next = curve.GetValue(x2);

                    // start point is intersect
                    if ((y1prev < y2prev && y1next > y2next)
                        || (y1prev > y2prev && y1next < y2next))
                    {
                       break;
                    }
                }
                else // (y1 != y2)
                {
                    // get x and y of next intervall
                    double x2; // next x
                    if (nextIndex < xList.Count - 1)
                    {
                        x2 = xList[nextIndex + 1];
                    }
                    else
                    {
                        // nextIndex point at last element
                        x2 = xList[nextIndex] + 1;
                    }
                    double y1_2 = this.GetValue(x2);
                    double y2_2 = curve.GetValue(x2);

                    // intersect in intervall?
                    if ((y1 > y2 && y1_2 < y2_2) || (y1 < y2 && y1_2 > y2_2))
                    {
                        return x + ((y1 - y2) * (x2 - x)) / ((y1 - y2) + (y2_2 - y1_2));
                    }
                }
                nextIndex++;
            }
            // Reached either after a break, returning the crossing node, or after the scan ran
            // out, returning NaN.
            return nextIndex < xList.Count ? xList[nextIndex] : double.NaN;
        }

        /// <summary>
        /// Lists every crossing or touching point over adjacent pairs of the merged x values, in
        /// ascending order; with fewer than two merged values the list is empty.
        /// </summary>
        public System.Collections.Generic.List<double> Intersects(NodeFunction curve)
        {
            System.Collections.Generic.List<double> intersects = new System.Collections.Generic.List<double>();

            // all intersections
            System.Collections.Generic.List<double> xList = new System.Collections.Generic.List<double>();
            System.Collections.Generic.IList<double> xList2;
            if (this.points.Count < curve.points.Count)
            {
                xList.AddRange(curve.points.Keys);
                xList2 = this.points.Keys;
            }
            else
            {
                xList.AddRange(this.points.Keys);
                xList2 = curve.points.Keys;
            }
            foreach (double x in xList2)
            {
                if (!xList.Contains(x))
                {
                    xList.Add(x);
                }
            }
            xList.Sort();

            for (int nextIndex = 1; nextIndex < xList.Count; nextIndex++)
            {
                double x1 = xList[nextIndex - 1];
                double x2 = xList[nextIndex];

                double cy1 = GetValue(x1);
                double cy2 = curve.GetValue(x1);

                double cy1_2 = GetValue(x2);
                double cy2_2 = curve.GetValue(x2);

                // A node with equal values is added whether or not the curves cross there, and
                // Contains stops a node shared by two neighbouring intervals from appearing twice.
                // Otherwise a sign change inside the interval gives the interpolated crossing, as
                // in NextIntersect.
                if (cy1 == cy2 && !intersects.Contains(x1))
                {
                    intersects.Add(x1);
                }
                else if (cy1_2 == cy2_2 && !intersects.Contains(x2))
                {
                    intersects.Add(x2);
                }
                else if ((cy1 > cy2 && cy1_2 < cy2_2) || (cy1 < cy2 && cy1_2 > cy2_2))
                {
                    double x = x1 + ((cy1 - cy2) * (x2 - x1) / ((cy1 - cy2) + (cy2_2 - cy1_2)));
                    intersects.Add(x);
                }
            }

            return intersects;
        }

        /// <summary>
        /// Returns a new NodeFunction of x_of_s Values 
        /// </summary>
        /// <param name="s_of_x"></param>
        /// <returns></returns>
        public NodeFunction Stretch(NodeFunction s_of_x)
        {
            // The result nodes come from two sources: each own node moved to x = s_of_x(x) with
            // its y kept, and each s_of_x node placed at its s value with this curve's value
            // there. Example: this {0:1, 2:3} with s_of_x {0:0, 2:4} gives {0:1, 4:3}. If two
            // inputs map to the same new x, the later one wins.
            NodeFunction cv_res = new NodeFunction();

            foreach (double step in points.Keys)
            {
                cv_res.AddPoint(s_of_x.GetValue(step), points[step]);
            }
            foreach (double step in s_of_x.points.Keys)
            {
                cv_res.AddPoint(s_of_x.points[step], GetValue(step));
            }
            return cv_res;
        }

        /// <summary>
        /// Returns a new NodeFunction of 
        /// Shrinks this nodefunction with inverse s_of_x to x_of_s
        /// </summary>
        /// <param name="x_of_s"></param>
        /// <returns></returns>
        public NodeFunction Shrink(NodeFunction x_of_s)
        {
            // Same construction as Stretch with the mapping curve named x_of_s; which way the x
            // axis is remapped depends only on the curve passed in.
            NodeFunction cv_res = new NodeFunction();

            foreach (double step in points.Keys)
            {
                cv_res.AddPoint(x_of_s.GetValue(step), points[step]);
            }
            foreach (double step in x_of_s.points.Keys)
            {
                cv_res.AddPoint(x_of_s.points[step], this.GetValue(step));
            }
            return cv_res;
        }

        public double MinValue
        {
            get
            {
                // Null or empty points give 0.0; otherwise every y value is scanned, starting from
                // Double.MaxValue.
                if (this.points == null)
                    return 0.0;
                if (this.points.Count == 0)
                    return 0.0;

                double minV = System.Double.MaxValue;
                foreach (double value in this.points.Values)
                {
                    minV = System.Math.Min(minV, value);
                }
                return minV;
            }
        }
        public double MaxValue
        {
            get
            {
                if (this.points == null)
                    return 0.0;
                if (this.points.Count == 0)
                    return 0.0;

                // Mirror of MinValue, starting the scan from Double.MinValue.
                double maxV = System.Double.MinValue;
                foreach (double value in this.points.Values)
                {
                    maxV = System.Math.Max(maxV, value);
                }
                return maxV;
            }
        }

        public double MinXValue
        {
            // sucht minimalen x Wert des Polygons
            get
            {
               // SortedList keeps its keys ascending, so the first key is the smallest x and the
               // last key the largest; with no nodes the result is 0.0.
               return (this.points != null && this.points.Count > 0) ? this.points.Keys[0] : 0.0;
            }
        }

        public double MaxXValue
        {
            // sucht maximalen x Wert des Polygons
            get
            {
                return (this.points != null && this.points.Count > 0) ? this.points.Keys[this.points.Count - 1] : 0.0;
            }
        }
    }
}
