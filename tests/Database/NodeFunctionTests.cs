/*
 * Tests of NodeFunction, a curve stored as (x, y) nodes. One test builds a three-node curve and
 * checks GetValue inside the nodes, between them and beyond both ends. The other subtracts two
 * curves with different node sets and checks the node count and values of the result.
 */
using NUnit.Framework;

using ZENTEFEN.Database;

namespace ZENTEFEN.Tests.Database
{
    /// <summary>
    /// NodeFunction holds the curves of the Glaser diagram (temperature, saturation and partial pressure).
    /// </summary>
    [TestFixture]
    public class NodeFunctionTests
    {
        [Test]
        public void GetValueInterpolatesAndExtrapolatesLinearly()
        {
            // Three nodes with different slopes: -50 per unit from 0.0 to 0.2, and -150 per unit
            // from 0.2 to 0.3.
            NodeFunction f = new NodeFunction();
            f.AddPoint(0.0, 20.0);
            f.AddPoint(0.2, 10.0);
            f.AddPoint(0.3, -5.0);

            Assert.AreEqual(20.0, f.GetValue(0.0), 1e-9);
            // 0.1 is halfway between the first two nodes: 20 + 0.5 · (10 − 20) = 15.
            Assert.AreEqual(15.0, f.GetValue(0.1), 1e-9);
            // 0.25 is halfway between the last two nodes: 10 + 0.5 · (−5 − 10) = 2.5.
            Assert.AreEqual(2.5, f.GetValue(0.25), 1e-9);
            // outside the nodes the first or last segment is extended
            Assert.AreEqual(25.0, f.GetValue(-0.1), 1e-9);
            // The last segment has slope −150, so −5 + 0.1 · (−150) = −20. Below the first node,
            // 20 + (−0.1) · (−50) = 25.
            Assert.AreEqual(-20.0, f.GetValue(0.4), 1e-9);
        }

        [Test]
        public void DifferenceOfTwoCurvesUsesTheNodesOfBoth()
        {
            NodeFunction a = new NodeFunction();
            a.AddPoint(0.0, 10.0);
            a.AddPoint(1.0, 10.0);
            NodeFunction b = new NodeFunction();
            b.AddPoint(0.0, 0.0);
            b.AddPoint(0.5, 5.0);
            b.AddPoint(1.0, 20.0);

            // a has nodes at 0 and 1, b at 0, 0.5 and 1. The difference has a node at each of the
            // three distinct x values.
            NodeFunction d = a - b;
            Assert.AreEqual(3, d.points.Count);
            // a has no node at 0.5, so its interpolated value 10 is used there: 10 − 5 = 5. At 1.0
            // the difference is 10 − 20 = −10.
            Assert.AreEqual(5.0, d.GetValue(0.5), 1e-9);
            Assert.AreEqual(-10.0, d.GetValue(1.0), 1e-9);
        }
    }
}
