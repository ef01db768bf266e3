// Stand-in for the native core's containers and maths that 002 wraps: the raster grid, the
// double matrix and the weighted graph, with the flat call surface XdlNative. The grid and the
// matrix keep their data in their own blocks; the graph keeps its edges in NativeHeap's table.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Elnovex.XDL
{
    /// <summary>
    /// The native grid, 72 bytes: rows x columns pixels of one data type (eDataType numbering).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 72)]
    public unsafe struct XGrid
    {
        public byte* Data;
        public int Rows;
        public int Cols;
        public int DataType;
        public int OwnsData;

        public static int ElementSize(int dataType)
        {
            switch (dataType)
            {
                case 1: case 2: return 1;
                case 3: case 4: return 2;
                case 5: case 6: case 7: return 4;
                case 8: return 8;
                default: return 0;
            }
        }

        public double GetValue(int r, int c)
        {
            byte* p = Data + ((long)r * Cols + c) * ElementSize(DataType);
            switch (DataType)
            {
                case 1: return *p;
                case 2: return *(sbyte*)p;
                case 3: return *(ushort*)p;
                case 4: return *(short*)p;
                case 5: return *(uint*)p;
                case 6: return *(int*)p;
                case 7: return *(float*)p;
                default: return *(double*)p;
            }
        }

        public void SetValue(int r, int c, double v)
        {
            byte* p = Data + ((long)r * Cols + c) * ElementSize(DataType);
            switch (DataType)
            {
                case 1: *p = (byte)v; break;
                case 2: *(sbyte*)p = (sbyte)v; break;
                case 3: *(ushort*)p = (ushort)v; break;
                case 4: *(short*)p = (short)v; break;
                case 5: *(uint*)p = (uint)v; break;
                case 6: *(int*)p = (int)v; break;
                case 7: *(float*)p = (float)v; break;
                default: *(double*)p = v; break;
            }
        }
    }

    /// <summary>
    /// The native matrix handle, 24 bytes: row-major doubles and the size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public unsafe struct MatrixHandle
    {
        public double* Data;
        public int Rows;
        public int Cols;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct tagXHitFlag
    {
        public int Flag;
        public int Index;
    }

    internal static unsafe class XdlNative
    {
        internal static void* Allocate(ulong size)
        {
            return NativeHeap.Allocate(size);
        }

        internal static void Free(void* p, ulong size)
        {
            NativeHeap.Free(p);
        }

        // ---- grid ----

        internal static XGrid* XGridConstruct(XGrid* p)
        {
            *p = default(XGrid);
            return p;
        }

        internal static XGrid* XGridConstruct(XGrid* p, int rows, int cols, int dataType)
        {
            *p = default(XGrid);
            p->DataType = dataType;
            XGridReform(p, rows, cols);
            return p;
        }

        /// <summary>
        /// With bCopy the grid takes its own copy of data; otherwise it uses data in place and
        /// never frees it.
        /// </summary>
        internal static XGrid* XGridConstruct(XGrid* p, void* data, int rows, int cols, int dataType, bool bCopy)
        {
            if (!bCopy || data == null)
            {
                *p = default(XGrid);
                p->Data = (byte*)data;
                p->Rows = rows;
                p->Cols = cols;
                p->DataType = dataType;
                return p;
            }
            XGridConstruct(p, rows, cols, dataType);
            Buffer.MemoryCopy(data, p->Data, (long)rows * cols * XGrid.ElementSize(dataType), (long)rows * cols * XGrid.ElementSize(dataType));
            return p;
        }

        internal static void XGridDestruct(XGrid* p)
        {
            if (p->OwnsData != 0)
            {
                NativeHeap.Free(p->Data);
            }
            p->Data = null;
            p->OwnsData = 0;
        }

        /// <summary>
        /// Gives the grid a new size, all pixels zero. False when the size or data type is invalid.
        /// </summary>
        internal static bool XGridReform(XGrid* p, int rows, int cols)
        {
            if (p == null || rows <= 0 || cols <= 0 || XGrid.ElementSize(p->DataType) == 0)
            {
                return false;
            }
            XGridDestruct(p);
            p->Data = (byte*)NativeHeap.Allocate((ulong)((long)rows * cols * XGrid.ElementSize(p->DataType)));
            p->OwnsData = 1;
            p->Rows = rows;
            p->Cols = cols;
            return true;
        }

        /// <summary>
        /// Rows R1..R2 and columns C1..C2, both inclusive, into dst.
        /// </summary>
        internal static bool XGridSubset(XGrid* src, XGrid* dst, int r1, int r2, int c1, int c2)
        {
            if (src == null || dst == null || src->Data == null || r1 < 0 || c1 < 0 || r2 < r1 || c2 < c1 || r2 >= src->Rows || c2 >= src->Cols)
            {
                return false;
            }
            dst->DataType = src->DataType;
            XGridReform(dst, r2 - r1 + 1, c2 - c1 + 1);
            for (int r = r1; r <= r2; r++)
            {
                for (int c = c1; c <= c2; c++)
                {
                    dst->SetValue(r - r1, c - c1, src->GetValue(r, c));
                }
            }
            return true;
        }

        internal static bool XGridFlipVert(XGrid* src, XGrid* dst)
        {
            return Flip(src, dst, true);
        }

        internal static bool XGridFlipHorz(XGrid* src, XGrid* dst)
        {
            return Flip(src, dst, false);
        }

        private static bool Flip(XGrid* src, XGrid* dst, bool vert)
        {
            if (!XGridSubset(src, dst, 0, src->Rows - 1, 0, src->Cols - 1))
            {
                return false;
            }
            for (int r = 0; r < src->Rows; r++)
            {
                for (int c = 0; c < src->Cols; c++)
                {
                    dst->SetValue(vert ? src->Rows - 1 - r : r, vert ? c : src->Cols - 1 - c, src->GetValue(r, c));
                }
            }
            return true;
        }

        internal static void XGridZerorize(XGrid* p)
        {
            XGridFillValue(p, 0.0, 1.7E+308, 1.7E+308, 1.7E+308);
        }

        /// <summary>
        /// Sets every pixel to val. The other three values are for other channels; 1.7E+308 means
        /// unused, and a grid here has one channel.
        /// </summary>
        internal static void XGridFillValue(XGrid* p, double val, double val2, double val3, double val4)
        {
            if (p == null || p->Data == null)
            {
                return;
            }
            for (int r = 0; r < p->Rows; r++)
            {
                for (int c = 0; c < p->Cols; c++)
                {
                    p->SetValue(r, c, val);
                }
            }
        }

        // ---- matrix ----

        internal static bool MatrixAlloc(MatrixHandle* m, int rows, int cols)
        {
            MatrixFree(m);
            if (rows <= 0 || cols <= 0)
            {
                return false;
            }
            m->Data = (double*)NativeHeap.Allocate((ulong)rows * (ulong)cols * 8ul);
            m->Rows = rows;
            m->Cols = cols;
            return true;
        }

        internal static void MatrixFree(MatrixHandle* m)
        {
            NativeHeap.Free(m->Data);
            m->Data = null;
            m->Rows = 0;
            m->Cols = 0;
        }

        internal static void MatrixZerorize(MatrixHandle* m)
        {
            for (int i = 0; i < m->Rows * m->Cols; i++)
            {
                m->Data[i] = 0.0;
            }
        }

        internal static int MatrixRowSize(MatrixHandle* m)
        {
            return m->Rows;
        }

        internal static int MatrixColumnSize(MatrixHandle* m)
        {
            return m->Cols;
        }

        internal static bool MatrixCopy(MatrixHandle* dst, MatrixHandle* src)
        {
            if (src->Data == null)
            {
                MatrixFree(dst);
                return true;
            }
            Store(dst, Load(src));
            return true;
        }

        internal static void MatrixTranspose(MatrixHandle* m)
        {
            Store(m, Transposed(Load(m)));
        }

        /// <summary>
        /// Inverts a square matrix in place and returns its determinant. A singular or non-square
        /// matrix is left as it was, and 0 is returned.
        /// </summary>
        internal static double MatrixInverse(MatrixHandle* m)
        {
            double det;
            double[,] inv = Inverted(Load(m), out det);
            if (inv != null)
            {
                Store(m, inv);
            }
            return det;
        }

        /// <summary>
        /// Left inverse (A'A)^-1 A' of a matrix with at least as many rows as columns.
        /// </summary>
        internal static bool MatrixInverseL(MatrixHandle* m)
        {
            double[,] a = Load(m);
            double det;
            double[,] inv = Inverted(Product(Transposed(a), a), out det);
            if (inv == null)
            {
                return false;
            }
            Store(m, Product(inv, Transposed(a)));
            return true;
        }

        /// <summary>
        /// Right inverse A' (A A')^-1 of a matrix with at least as many columns as rows.
        /// </summary>
        internal static bool MatrixInverseR(MatrixHandle* m)
        {
            double[,] a = Load(m);
            double det;
            double[,] inv = Inverted(Product(a, Transposed(a)), out det);
            if (inv == null)
            {
                return false;
            }
            Store(m, Product(Transposed(a), inv));
            return true;
        }

        /// <summary>
        /// Pseudo-inverse of a full-rank matrix: the left inverse of a tall one, the right inverse
        /// of a wide one.
        /// </summary>
        internal static bool MatrixInverseP(MatrixHandle* m)
        {
            return m->Rows >= m->Cols ? MatrixInverseL(m) : MatrixInverseR(m);
        }

        private static double[,] Load(MatrixHandle* m)
        {
            double[,] a = new double[m->Rows, m->Cols];
            for (int r = 0; r < m->Rows; r++)
            {
                for (int c = 0; c < m->Cols; c++)
                {
                    a[r, c] = m->Data[r * m->Cols + c];
                }
            }
            return a;
        }

        private static void Store(MatrixHandle* m, double[,] a)
        {
            int rows = a.GetLength(0);
            int cols = a.GetLength(1);
            if (rows != m->Rows || cols != m->Cols)
            {
                MatrixAlloc(m, rows, cols);
            }
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    m->Data[r * cols + c] = a[r, c];
                }
            }
        }

        internal static double[,] Transposed(double[,] a)
        {
            double[,] t = new double[a.GetLength(1), a.GetLength(0)];
            for (int r = 0; r < a.GetLength(0); r++)
            {
                for (int c = 0; c < a.GetLength(1); c++)
                {
                    t[c, r] = a[r, c];
                }
            }
            return t;
        }

        internal static double[,] Product(double[,] a, double[,] b)
        {
            double[,] p = new double[a.GetLength(0), b.GetLength(1)];
            for (int r = 0; r < a.GetLength(0); r++)
            {
                for (int c = 0; c < b.GetLength(1); c++)
                {
                    for (int k = 0; k < a.GetLength(1); k++)
                    {
                        p[r, c] += a[r, k] * b[k, c];
                    }
                }
            }
            return p;
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting; null when singular or not square.
        /// </summary>
        internal static double[,] Inverted(double[,] a, out double det)
        {
            det = 0.0;
            int n = a.GetLength(0);
            if (n == 0 || n != a.GetLength(1))
            {
                return null;
            }
            double[,] w = (double[,])a.Clone();
            double[,] inv = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                inv[i, i] = 1.0;
            }
            double d = 1.0;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                {
                    if (Math.Abs(w[r, col]) > Math.Abs(w[pivot, col]))
                    {
                        pivot = r;
                    }
                }
                if (Math.Abs(w[pivot, col]) < 1E-300)
                {
                    return null;
                }
                if (pivot != col)
                {
                    d = -d;
                    for (int c = 0; c < n; c++)
                    {
                        double t = w[col, c]; w[col, c] = w[pivot, c]; w[pivot, c] = t;
                        t = inv[col, c]; inv[col, c] = inv[pivot, c]; inv[pivot, c] = t;
                    }
                }
                double pv = w[col, col];
                d *= pv;
                for (int c = 0; c < n; c++)
                {
                    w[col, c] /= pv;
                    inv[col, c] /= pv;
                }
                for (int r = 0; r < n; r++)
                {
                    if (r != col && w[r, col] != 0.0)
                    {
                        double f = w[r, col];
                        for (int c = 0; c < n; c++)
                        {
                            w[r, c] -= f * w[col, c];
                            inv[r, c] -= f * inv[col, c];
                        }
                    }
                }
            }
            det = d;
            return inv;
        }

        // ---- graph ----

        private class GraphState
        {
            public int NumNodes;
            public Dictionary<long, double> Edges = new Dictionary<long, double>();
            public double[] Cost = new double[0];
        }

        private static long EdgeKey(int nS, int nE)
        {
            return ((long)nS << 32) | (uint)nE;
        }

        internal static CG.XGraph* XGraphConstruct(CG.XGraph* p)
        {
            NativeHeap.State<GraphState>(p);
            return p;
        }

        internal static void XGraphDestruct(CG.XGraph* p)
        {
            NativeHeap.DropState(p);
        }

        /// <summary>
        /// Sets the node count and removes every edge.
        /// </summary>
        internal static bool XGraphSetNumNodes(CG.XGraph* p, int nNumNodes)
        {
            if (nNumNodes <= 0)
            {
                return false;
            }
            GraphState g = NativeHeap.State<GraphState>(p);
            g.NumNodes = nNumNodes;
            g.Edges.Clear();
            g.Cost = new double[0];
            return true;
        }

        /// <summary>
        /// A directed edge from nS to nE; false for a node out of range or a negative weight.
        /// </summary>
        internal static bool XGraphAddEdge(CG.XGraph* p, int nS, int nE, double weight)
        {
            GraphState g = NativeHeap.State<GraphState>(p);
            if (nS < 0 || nE < 0 || nS >= g.NumNodes || nE >= g.NumNodes || weight < 0.0)
            {
                return false;
            }
            g.Edges[EdgeKey(nS, nE)] = weight;
            return true;
        }

        internal static bool XGraphRemoveEdge(CG.XGraph* p, int nS, int nE)
        {
            return NativeHeap.State<GraphState>(p).Edges.Remove(EdgeKey(nS, nE));
        }

        internal static void XGraphRemoveAllEdges(CG.XGraph* p)
        {
            NativeHeap.State<GraphState>(p).Edges.Clear();
        }

        /// <summary>
        /// Costs of the shortest paths from nS to every node; an unreachable node costs 1.7E+308.
        /// </summary>
        internal static bool XGraphDijkstra(CG.XGraph* p, int nS)
        {
            GraphState g = NativeHeap.State<GraphState>(p);
            if (nS < 0 || nS >= g.NumNodes)
            {
                return false;
            }
            double[] cost = new double[g.NumNodes];
            bool[] done = new bool[g.NumNodes];
            for (int i = 0; i < cost.Length; i++)
            {
                cost[i] = 1.7E+308;
            }
            cost[nS] = 0.0;
            for (int step = 0; step < cost.Length; step++)
            {
                int u = -1;
                for (int i = 0; i < cost.Length; i++)
                {
                    if (!done[i] && cost[i] < 1.7E+308 && (u < 0 || cost[i] < cost[u]))
                    {
                        u = i;
                    }
                }
                if (u < 0)
                {
                    break;
                }
                done[u] = true;
                foreach (KeyValuePair<long, double> e in g.Edges)
                {
                    int s = (int)(e.Key >> 32);
                    int t = (int)(uint)e.Key;
                    if (s == u && cost[u] + e.Value < cost[t])
                    {
                        cost[t] = cost[u] + e.Value;
                    }
                }
            }
            g.Cost = cost;
            return true;
        }

        internal static double XGraphGetCost(CG.XGraph* p, int nNodeIndex)
        {
            double[] cost = NativeHeap.State<GraphState>(p).Cost;
            return (nNodeIndex >= 0 && nNodeIndex < cost.Length) ? cost[nNodeIndex] : 1.7E+308;
        }
    }
}

namespace Elnovex.XDL.CG
{
    [StructLayout(LayoutKind.Sequential, Size = 80)]
    public struct XGraph
    {
    }
}
