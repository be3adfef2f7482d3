/*
 * Generates the quiver mesh procedurally. Build feeds a Builder prisms, a disc, a box, strap quads
 * and arrows. The Builder accumulates vertex, UV and index lists until ToMesh scales the positions
 * by 4.25 and packs them into a Unity Mesh. Each triangle gets three vertices of its own, all with
 * the UV at the centre of one atlas cell, so faces are flat colours. The winding of each face is
 * chosen from an outward hint. FoodbagMesh reuses this Builder and these colour cells.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FenreNix.EquipmentSlots.Quiver
{
    /// <summary>
    /// The quiver model: a leather tube with bands, a strap down its side and three feathered
    /// arrows poking out of the top, coloured from a 2x2 grid of cells in the texture atlas.
    /// </summary>
    internal static class QuiverMesh
    {
        /// <summary>
        /// Eight-sided rings for prisms and discs, and the number of strap segments; Rod uses its
        /// own count of 4.
        /// </summary>
        private const int Sides = 8;
        private const float Scale = 4.25f;

        internal static readonly Rect Leather = Cell(0, 1);
        internal static readonly Rect DarkLeather = Cell(1, 1);
        internal static readonly Rect Wood = Cell(0, 0);
        internal static readonly Rect Feather = Cell(1, 0);

        /// <summary>
        /// Each cell is a 0.3 square inset by 0.10 inside a quarter of the atlas. For example,
        /// Cell(1, 1) is (0.6, 0.6, 0.3, 0.3), and Mid samples its centre at (0.75, 0.75).
        /// </summary>
        private static Rect Cell(int x, int y) => new Rect(x / 2f + 0.10f, y / 2f + 0.10f, 0.3f, 0.3f);

        public static Mesh Build()
        {
            var builder = new Builder();

            // Tube, closed at the bottom, with a dark disc near the top.
            builder.Prism(-0.25f, 0.20f, 0.052f, 0.068f, Leather, capBottom: true, capTop: false);
            builder.Disc(0.19f, 0.060f, DarkLeather);

            // Bands near the bottom and near the top.
            builder.Prism(-0.215f, -0.17f, 0.058f, 0.060f, DarkLeather, capBottom: true, capTop: true);
            builder.Prism(0.12f, 0.17f, 0.066f, 0.069f, DarkLeather, capBottom: true, capTop: true);
            // A rim around the opening.
            builder.Prism(0.185f, 0.205f, 0.068f, 0.072f, DarkLeather, false, false);

            // Buckle, then the strap running down the side in short double-sided quads.
            builder.Box(new Vector3(0.060f, -0.192f, 0f), new Vector3(0.012f, 0.035f, 0.030f), Feather, new Vector2(0.75f, 0.12f));
            for (int i = 0; i < Sides; i++)
            {
                // Consecutive points at t = i/8 and (i+1)/8 bound one strip segment, so eight
                // segments run from the top of the strap to the buckle.
                Vector3 p0 = StrapPoint(i / (float)Sides);
                Vector3 p1 = StrapPoint((i + 1) / (float)Sides);
                var thickness = new Vector3(0f, 0f, 0.014f);
                // Offsetting by ±0.014 in z gives a strip 0.028 wide, and double-siding keeps it
                // visible from either side.
                builder.Quad(p0 - thickness, p0 + thickness, p1 + thickness, p1 - thickness, Vector3.right, DarkLeather, true);
            }

            // Three arrows, feather end out of the tube.
            Arrow(builder, new Vector3(-0.020f, 0.15f, 0.010f), new Vector3(-0.045f, 0.38f, 0.020f));
            Arrow(builder, new Vector3(0.015f, 0.15f, -0.015f), new Vector3(0.020f, 0.40f, -0.025f));
            Arrow(builder, new Vector3(0.010f, 0.15f, 0.025f), new Vector3(0.050f, 0.37f, 0.040f));

            return builder.ToMesh("NathansQuiver");
        }

        private static Vector3 StrapPoint(float t)
        {
            // At t = 0 the point is (0.072, 0.15). At t = 0.5 the sine peaks, giving (0.147,
            // -0.021). At t = 1 it returns to x ≈ 0.072 at y = -0.192, so the strap arcs away from
            // the tube.
            float angle = Mathf.PI * t;
            return new Vector3(0.072f + 0.075f * Mathf.Sin(angle), Mathf.Lerp(0.15f, -0.192f, t), 0f);
        }

        private static void Arrow(Builder b, Vector3 from, Vector3 to)
        {
            b.Rod(from, to, 0.0065f, Wood);

            Vector3 along = (to - from).normalized;
            Vector3 side = Vector3.Cross(along, Vector3.forward);
            // When the shaft runs almost along z, its cross product with forward is near zero, so
            // the right axis gives a usable perpendicular instead.
            if (side.sqrMagnitude < 1e-3f) side = Vector3.Cross(along, Vector3.right);
            side.Normalize();
            Vector3 other = Vector3.Cross(along, side).normalized;

            foreach (Vector3 radial in new[] { side, other })
            {
                Vector3 offset = radial * 0.020f;
                // Two crossed fletching quads, each 0.040 wide, span from 0.075 to 0.008 units
                // back from the feather tip.
                Vector3 tail = to - along * 0.075f;
                Vector3 head = to - along * 0.008f;
                b.Quad(tail - offset, tail + offset, head + offset, head - offset,
                       Vector3.Cross(along, radial).normalized, Feather, true);
            }
        }

        internal sealed class Builder
        {
            private readonly List<Vector3> _v = new List<Vector3>();
            private readonly List<Vector2> _uv = new List<Vector2>();
            private readonly List<int> _t = new List<int>();

            private static Vector2 Mid(Rect r) => new Vector2(r.x + r.width / 2f, r.y + r.height / 2f);

            public void Tri(Vector3 a, Vector3 b, Vector3 c, Vector3 outward, Rect uv)
            {
                // A negative dot product means the edge order winds against the outward hint, so
                // the last two indices are swapped to make the face point outward.
                bool flip = Vector3.Dot(Vector3.Cross(b - a, c - a), outward) < 0f;
                // i indexes the first of the three vertices just added; no vertex is shared
                // between triangles.
                int i = _v.Count;

                _v.Add(a); _v.Add(b); _v.Add(c);
                Vector2 m = Mid(uv); _uv.Add(m); _uv.Add(m); _uv.Add(m);

                if (flip) { _t.Add(i); _t.Add(i + 2); _t.Add(i + 1); }
                else { _t.Add(i); _t.Add(i + 1); _t.Add(i + 2); }
            }

            public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 outward, Rect uv, bool doubleSided = false)
            {
                Tri(a, b, c, outward, uv);
                Tri(a, c, d, outward, uv);
                if (doubleSided)
                {
                    // Repeating both triangles with the opposite hint adds reversed winding, so
                    // the quad also renders from behind.
                    Tri(a, b, c, -outward, uv);
                    Tri(a, c, d, -outward, uv);
                }
            }

            private static Vector3 Ring(int i, float r, float y)
            {
                // Steps are 45 degrees; for example i = 2 gives (0, y, r).
                float a = i * Mathf.PI * 2f / Sides;
                return new Vector3(r * Mathf.Cos(a), y, r * Mathf.Sin(a));
            }

            public void Prism(float y0, float y1, float r0, float r1, Rect uv, bool capBottom, bool capTop)
            {
                for (int i = 0; i < Sides; i++)
                {
                    int j = (i + 1) % Sides;
                    // Adding the unit ring points i and j bisects the face, giving its horizontal
                    // outward direction. Only the sign of the dot product in Tri uses it, so
                    // tapering radii do not matter.
                    Vector3 outward = (Ring(i, 1f, 0f) + Ring(j, 1f, 0f)).normalized;

                    Quad(Ring(i, r0, y0), Ring(j, r0, y0), Ring(j, r1, y1), Ring(i, r1, y1), outward, uv);
                    // Caps are triangle fans from the ring's centre, wound downward at the bottom
                    // and upward at the top.
                    if (capBottom) Tri(new Vector3(0, y0, 0), Ring(i, r0, y0), Ring(j, r0, y0), Vector3.down, uv);
                    if (capTop) Tri(new Vector3(0, y1, 0), Ring(i, r1, y1), Ring(j, r1, y1), Vector3.up, uv);
                }
            }

            public void Disc(float y, float r, Rect uv)
            {
                for (int i = 0; i < Sides; i++)
                {
                    Tri(new Vector3(0, y, 0), Ring(i, r, y), Ring((i + 1) % Sides, r, y), Vector3.up, uv);
                }
            }

            // An axis-aligned box; its faces take their colour from uvOverride.
            public void Box(Vector3 center, Vector3 half, Rect uv, Vector2 uvOverride)
            {
                var faceUv = new Rect(uvOverride.x - 0.05f, uvOverride.y - 0.05f, 0.10f, 0.10f);

                foreach (Vector3 n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                {
                    // Up and down faces take right as u, and all others take up, so u is never
                    // parallel to the face normal.
                    Vector3 u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                    Vector3 v = Vector3.Cross(n, u).normalized;
                    // Scaling the unit axes by half picks each half-extent along its own axis. o
                    // is the face centre, and o ± us ± vs are its corners.
                    Vector3 o = center + Vector3.Scale(n, half);
                    Vector3 us = Vector3.Scale(u, half), vs = Vector3.Scale(v, half);
                    Quad(o - us - vs, o + us - vs, o + us + vs, o - us + vs, n, faceUv);
                }
            }

            public void Rod(Vector3 from, Vector3 to, float r, Rect uv)
            {
                Vector3 along = (to - from).normalized;
                Vector3 side = Vector3.Cross(along, Vector3.forward);
                if (side.sqrMagnitude < 1e-3f) side = Vector3.Cross(along, Vector3.right);
                side.Normalize();
                Vector3 other = Vector3.Cross(along, side).normalized;

                // This local constant hides the class's 8, giving the rod a square cross-section.
                const int Sides = 4;
                for (int i = 0; i < Sides; i++)
                {
                    float a0 = i * Mathf.PI * 2f / Sides, a1 = (i + 1) * Mathf.PI * 2f / Sides;
                    Vector3 p0 = (side * Mathf.Cos(a0) + other * Mathf.Sin(a0)) * r;
                    Vector3 p1 = (side * Mathf.Cos(a1) + other * Mathf.Sin(a1)) * r;
                    // p0 + p1 points from the axis to the middle of this side, which serves as its
                    // outward hint.
                    Quad(from + p0, from + p1, to + p1, to + p0, p0 + p1, uv);
                }
            }

            public Mesh ToMesh(string name)
            {
                var mesh = new Mesh { name = name };
                // Scaling happens only here, so every coordinate above is in unscaled units. For
                // example, the tube's height of 0.45 becomes 1.9125.
                mesh.SetVertices(_v.ConvertAll(v => v * Scale));
                mesh.SetUVs(0, _uv);
                mesh.SetTriangles(_t, 0);
                // With no shared vertices, the recalculated normals come out flat per face.
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                return mesh;
            }
        }
    }
}
