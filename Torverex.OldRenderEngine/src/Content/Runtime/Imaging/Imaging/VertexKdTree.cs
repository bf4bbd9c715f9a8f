/*
 * Builds a two-dimensional kd-tree over a range of polygon vertices for region queries. Build
 * sorts vertex indices once per axis. BuildNode then splits at medians on alternating axes, and
 * ranks keep both axis orders in step, so no further sorting is needed. Nodes sit in heap order in
 * tree, filled level by level, so every slot below the vertex count is used. Arrays come from
 * pluggable factories whose contexts are handed to matching releasers.
 */
using System;
using Vector2D = Torverex.Scripting.Compatibility.Vector2D;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Imaging
{
	internal sealed partial class VertexKdTree
	{
		/// <summary>
		/// A factory returns an array and a context that is later given to the paired releaser;
		/// every index below size gets written.
		/// </summary>
		public delegate int[] IntArrayFactory(int size, out object context);
		public delegate void  ArrayReleaser(object context);
		public delegate double[] RealArrayFactory(int size, out object context);

		/// <summary>
		/// The default factories return a null context, so the releasers never reach ReleaseArray
		/// through them.
		/// </summary>
		private static int[] CreateIntArray(int size, out object context)
		{
			context = null;
			return new int[size];
		}

		private static double[] CreateRealArray(int size, out object context)
		{
			context = null;
			return new double[size];
		}

		private static void   ReleaseArray(object context)
		{
		}

		private readonly IntArrayFactory intArrayFactory;
		private readonly RealArrayFactory realArrayFactory;
		private readonly ArrayReleaser intArrayReleaser;
		private readonly ArrayReleaser realArrayReleaser;
		private int nodeCount;
		private double[]    xs;
		private double[]    ys;
		private int[]       tree;
		private object      xsContext;
		private object      ysContext;
		private object      treeContext;
		private double      minX;
		private double      maxX;
		private double      minY;
		private double      maxY;
		private int         depth;

		public VertexKdTree()
		{
			intArrayFactory = CreateIntArray;
			intArrayReleaser = ReleaseArray;
			realArrayFactory = CreateRealArray;
			realArrayReleaser = ReleaseArray;
		}

		public VertexKdTree(Vector2D[] polygon)
		{
			intArrayFactory = CreateIntArray;
			intArrayReleaser = ReleaseArray;
			realArrayFactory = CreateRealArray;
			realArrayReleaser = ReleaseArray;
			// polygon.Length is read first, so a null polygon throws here instead of leaving an
			// empty tree.
			Build(polygon, 0, polygon.Length);
		}

		public VertexKdTree(Vector2D[] polygon, int vertexOffset, int vertexCount)
		{
			intArrayFactory = CreateIntArray;
			intArrayReleaser = ReleaseArray;
			realArrayFactory = CreateRealArray;
			realArrayReleaser = ReleaseArray;
			Build(polygon, vertexOffset, vertexCount);
		}

		public VertexKdTree(Vector2D[] polygon, int vertexOffset, int vertexCount,
			IntArrayFactory intFactory, ArrayReleaser intReleaser,
			RealArrayFactory realFactory, ArrayReleaser realReleaser)
		{
			intArrayFactory = intFactory;
			intArrayReleaser = intReleaser;
			realArrayFactory = realFactory;
			realArrayReleaser = realReleaser;
			Build(polygon, vertexOffset, vertexCount);
		}

		private static unsafe void SortIndices(double* v, int* ind, int left, int right)
		{
			// Short ranges use bubble passes that carry the larger value rightward and then shrink
			// right to the last swap. A pass with no swap sets right to left and ends the loop.
			if (right - left < 32)
			{
				int i, j, h;
				double t;
				int l;
				double pVal;
				for(;left < right; right = i)
				{
					i = left;
					h = ind[left];
					t = v[h];
					for(j = left; j < right; j++)
					{
						l = ind[j + 1];
						pVal = v[l];
						if(t > pVal)
						{
							ind[j + 1] = h;
							ind[j] = l;
							i = j;
							continue;
						}
						h = l;
						t = pVal;
					}
				}
				return;
			}
			int low = left;
			int high = right;
			// + binds tighter than >>, so this is the midpoint (left + right) / 2.
			double pivot = v[ind[left + right >> 1]];
			while (true)
			{
				{
					while (v[ind[low]] < pivot)
					{
						low++;
					}
					while (v[ind[high]] > pivot)
					{
						high--;
					}
					if (low <= high)
					{
						int swap = ind[low];
						ind[low++] = ind[high];
						ind[high--] = swap;
					}
				}
				if (low >= high)
				{
					break;
				}
			}
			if (left < high)
			{
				SortIndices(v, ind, left, high);
			}
			if (low < right)
			{
				SortIndices(v, ind, low, right);
			}
		}

		/// <summary>
		/// Each context is released and then nulled, so calling Clear a second time releases
		/// nothing.
		/// </summary>
		public void Clear()
		{
			ReleaseRealArray(ref xsContext);
			ReleaseRealArray(ref ysContext);
			ReleaseIntArray(ref treeContext);
			xs = null;
			ys = null;
			tree = null;
			minX = 0.0;
			maxX = 0.0;
			minY = 0.0;
			maxY = 0.0;
			depth = 0;
			nodeCount = 0;
		}

		/// <summary>
		/// Depth is read when this is called, so create the context after Build.
		/// </summary>
		public DFX CreateSearchContext()
		{
			return new DFX(depth);
		}

		public unsafe void Build(Vector2D[] polygon, int vertexOffset, int vertexCount)
		{
			Clear();
			// A null polygon or a count of zero or less leaves the tree cleared, and Query then
			// returns null.
			if (polygon != null && vertexCount > 0)
			{
				int i;
				Vector2D vector2D;

				minX = double.MaxValue;
				minY = double.MaxValue;
				maxX = double.MinValue;
				maxY  = double.MinValue;
				nodeCount = vertexCount;
				xs = realArrayFactory(vertexCount, out xsContext);
				ys = realArrayFactory(vertexCount, out ysContext);
				tree = intArrayFactory(vertexCount, out treeContext);

				object sortedXContext;
				object sortedYContext;
				object scratchContext;
				object rankXContext;
				object rankYContext;

				fixed (double* vPtr = xs)
				{
					fixed (double* vPtr2 = ys)
					{
						fixed (int* sortedX = intArrayFactory(vertexCount, out sortedXContext))
						{
							fixed (int* sortedY = intArrayFactory(vertexCount, out sortedYContext))
							{
								fixed (int* scratch = intArrayFactory(vertexCount, out scratchContext))
								{
									fixed (int* rankX = intArrayFactory(vertexCount, out rankXContext))
									{
										fixed (int* rankY = intArrayFactory(vertexCount, out rankYContext))
										{
											for (i = 0; i < vertexCount; i++)
											{
												// Vertex i of the tree is polygon[vertexOffset + i],
												// so the whole range must lie within the array.
												vector2D = polygon[i + vertexOffset];
												vPtr[i] = vector2D.X;
												vPtr2[i] = vector2D.Y;
											}
											for (i = 0; i < vertexCount; i++)
											{
												sortedX[i] = i;
												sortedY[i] = i;
												rankX[i] = i;
												rankY[i] = i;
											}
											// A single vertex needs no sorting. BuildNode reads its
											// rank 0 set above, not whatever the factory returned.
											if (vertexCount > 1)
											{
												SortIndices(vPtr, sortedX, 0, vertexCount - 1);
												for (i = 0; i < vertexCount; i++)
												{
													// rankX[v] is v's position in x order. BuildNode
													// splits by this position, not by coordinate, so
													// equal coordinates still divide cleanly.
													rankX[sortedX[i]] = i;
												}
												SortIndices(vPtr2, sortedY, 0, vertexCount - 1);
												for (i = 0; i < vertexCount; i++)
												{
													rankY[sortedY[i]] = i;
												}
											}
											// The root, node 0 at level 1, splits on x first, with
											// y as the other axis.
											BuildNode(0, vPtr, sortedX, rankX, 0, vertexCount - 1, vPtr2, sortedY, rankY, scratch, 1);
										}
									}
								}
							}
						}
					}
				}

				ReleaseIntArray(ref sortedXContext);
				ReleaseIntArray(ref sortedYContext);
				ReleaseIntArray(ref scratchContext);
				ReleaseIntArray(ref rankXContext);
				ReleaseIntArray(ref rankYContext);
			}
		}

		/// <summary>
		/// Returns null before any successful Build. Otherwise the buffer handed to E is sized to
		/// the tree and is copied into an array of the count that E returns.
		/// </summary>
		public int[] Query(GFX region, DFX searchContext)
		{
			if (tree != null)
			{
				int[] buffer = new int[tree.Length];
				int count = E(region, buffer, searchContext);
				int[] result = new int[count];
				Array.Copy(buffer, result, count);
				return result;
			}
			return null;
		}

		/// <summary>
		/// Puts the median of the range left..right along the current axis at this node. It then
		/// splits the other axis order around that median and recurses with the axes swapped.
		/// </summary>
		private unsafe void BuildNode(int node, double* values, int* order, int* rank, int left, int right, double* otherValues, int* otherOrder, int* otherRank, int* scratch, int level)
		{
			int count = right - left + 1;
			int median = left;
			// Picks the median so that the tree stays filled level by level. For a count of 5,
			// height is 2, levelWidth 4 and lastLevelCount 2, so median = left + 1 + 2, which
			// leaves 3 nodes on the left and 1 on the right.
			if (count > 1)
			{
				int remaining = count;
				int height = -1;
				while (remaining > 0)
				{
					remaining >>= 1;
					height++;
				}
				int levelWidth = 1 << height;
				int fullCount = levelWidth - 1;
				int lastLevelCount = count - fullCount;
				int halfWidth = levelWidth >> 1;
				int halfCount = halfWidth - 1;
				median += halfCount + ((lastLevelCount < halfWidth) ? lastLevelCount : halfWidth);
			}
			int vertex = order[median];
			tree[node] = vertex;
			if (level > depth)
			{
				depth = level;
			}
			double x = xs[vertex];
			if (x < minX)
			{
				minX = x;
			}
			if (x > maxX)
			{
				maxX = x;
			}
			double y = ys[vertex];
			if (y < minY)
			{
				minY = y;
			}
			if (y > maxY)
			{
				maxY = y;
			}
			int* source = scratch + left;
			int* target = otherOrder + left;
			int lower = left;
			int upper = median + 1;
			int* current = target;
			int* end = otherOrder + right;
			// Moves each vertex of the other axis order into the lower or upper half of scratch by
			// its current-axis rank, keeping other-axis order within each half and updating
			// otherRank to its new slot. The median vertex itself is dropped.
			while (current <= end)
			{
				int other = *(current++);
				int position = rank[other];
				if (position < median)
				{
					scratch[lower] = other;
					otherRank[other] = lower++;
				}
				else if (position > median)
				{
					scratch[upper] = other;
					otherRank[other] = upper++;
				}
			}
			// The current axis order needs no change, since its entries below median already form
			// the lower half.
			while (target <= end)
			{
				*(target++) = *(source++);
			}
			int leftChild = (node << 1) + 1;
			int rightChild = leftChild + 1;
			if (median > left)
			{
				BuildNode(leftChild, otherValues, otherOrder, otherRank, left, median - 1, values, order, rank, scratch, level + 1);
			}
			if (median < right)
			{
				BuildNode(rightChild, otherValues, otherOrder, otherRank, median + 1, right, values, order, rank, scratch, level + 1);
			}
		}

		/// <summary>
		/// Writes the vertex of every node in the subtree under ind into ret, using a stack
		/// supplied by the caller. The child &lt; nodeCount test works because the heap layout
		/// leaves no gaps. The right child is pushed last, so it is visited first.
		/// </summary>
		private unsafe void CollectSubtree(int ind, int[] ret, ref int index, int* ord, int* stack)
		{
			*stack = ind;
			int count = 1;
			int limit = nodeCount;
			while (count > 0)
			{
				int current = stack[--count];
				ret[index++] = ord[current];
				int child = (current << 1) + 1;
				if (child < limit)
				{
					stack[count++] = child;
					int sibling = child + 1;
					if (sibling < limit)
					{
						stack[count++] = sibling;
					}
				}
			}
		}

		/// <summary>
		/// A null context is skipped, and a released one is nulled, so neither a default array nor
		/// an already released one reaches the releaser.
		/// </summary>
		private void ReleaseIntArray(ref object array)
		{
			if (array != null)
			{
				intArrayReleaser(array);
				array = null;
			}
		}

		private void ReleaseRealArray(ref object array)
		{
			if (array != null)
			{
				realArrayReleaser(array);
				array = null;
			}
		}
	}
}
