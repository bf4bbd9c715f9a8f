using System.Collections.Generic;

namespace Torverex.Base.Collections
{
  /// <summary>
  /// Dependency graph of objects. Each object stands once in the graph as a node; a node may have
  /// predecessors that must be handled before it. Nodes without predecessors are the roots, in
  /// the order they became roots (nodes that became roots through a dependency come first).
  /// Not thread safe.
  /// </summary>
  public class Graph<T>
  {
    /// <summary>
    /// One object in the graph with its links.
    /// </summary>
    public sealed class GraphNode
    {
      internal readonly List<GraphNode> Predecessors = new List<GraphNode>();
      internal readonly List<GraphNode> Successors = new List<GraphNode>();

      internal GraphNode(T nodeObject)
      {
        NodeObject = nodeObject;
      }

      /// <summary>
      /// The object this node stands for.
      /// </summary>
      public T NodeObject { get; }

      /// <summary>
      /// Whether the node is still part of a graph.
      /// </summary>
      public bool IsInGraph { get; internal set; }
    }

    private readonly bool _withReset;
    private readonly Dictionary<T, GraphNode> _nodes = new Dictionary<T, GraphNode>();
    private readonly List<GraphNode> _roots = new List<GraphNode>();

    /// <summary>
    /// Creates an empty graph.
    /// </summary>
    /// <param name="withReset">When <c>true</c>, adding an object that is already in the graph
    /// resets it: its links are dropped and it is queued again as the last root. When <c>false</c>
    /// such an add leaves the graph unchanged.</param>
    public Graph(bool withReset)
    {
      _withReset = withReset;
    }

    /// <summary>
    /// The nodes without predecessors; the first one is the next to handle.
    /// </summary>
    public IList<GraphNode> Roots => _roots;

    /// <summary>
    /// Number of nodes in the graph.
    /// </summary>
    public int Count => _nodes.Count;

    /// <summary>
    /// Whether the object stands in the graph.
    /// </summary>
    public bool Contains(T nodeObject)
    {
      return _nodes.ContainsKey(nodeObject);
    }

    /// <summary>
    /// Adds an object as a new root at the end of the roots.
    /// </summary>
    /// <returns>The node of the object.</returns>
    public GraphNode Add(T nodeObject)
    {
      if (_nodes.TryGetValue(nodeObject, out var node))
      {
        if (!_withReset)
        {
          return node;
        }

        Remove(node);
      }

      node = new GraphNode(nodeObject) { IsInGraph = true };
      _nodes.Add(nodeObject, node);
      _roots.Add(node);
      return node;
    }

    /// <summary>
    /// Makes the given objects predecessors of the node, adding those not yet in the graph.
    /// A link that would close a cycle is not made.
    /// </summary>
    /// <returns><c>true</c> if at least one predecessor was linked to the node.</returns>
    public bool AddPredecessors(GraphNode node, IList<T> predecessors)
    {
      if (node == null || !node.IsInGraph || predecessors == null)
      {
        return false;
      }

      var added = false;
      var insertIndex = 0;
      for (var i = 0; i < predecessors.Count; i++)
      {
        var nodeObject = predecessors[i];
        if (nodeObject == null || EqualityComparer<T>.Default.Equals(nodeObject, node.NodeObject))
        {
          continue;
        }

        if (_nodes.TryGetValue(nodeObject, out var predecessor))
        {
          if (predecessor.Successors.Contains(node) || IsReachable(node, predecessor))
          {
            // Already linked, or the link would close a cycle
            continue;
          }
        }
        else
        {
          // New predecessors are handled before the other roots
          predecessor = new GraphNode(nodeObject) { IsInGraph = true };
          _nodes.Add(nodeObject, predecessor);
          _roots.Insert(insertIndex++, predecessor);
        }

        predecessor.Successors.Add(node);
        node.Predecessors.Add(predecessor);
        added = true;
      }

      if (added)
      {
        _roots.Remove(node);
      }

      return added;
    }

    /// <summary>
    /// Removes a node. Successors that are left without predecessors become the first roots.
    /// </summary>
    public void Remove(GraphNode node)
    {
      if (node == null || !node.IsInGraph)
      {
        return;
      }

      node.IsInGraph = false;
      _nodes.Remove(node.NodeObject);
      _roots.Remove(node);

      foreach (var predecessor in node.Predecessors)
      {
        predecessor.Successors.Remove(node);
      }

      node.Predecessors.Clear();

      var insertIndex = 0;
      foreach (var successor in node.Successors)
      {
        successor.Predecessors.Remove(node);
        if (successor.Predecessors.Count == 0 && successor.IsInGraph)
        {
          _roots.Insert(insertIndex++, successor);
        }
      }

      node.Successors.Clear();
    }

    /// <summary>
    /// Removes all nodes.
    /// </summary>
    public void Clear()
    {
      foreach (var node in _nodes.Values)
      {
        node.IsInGraph = false;
        node.Predecessors.Clear();
        node.Successors.Clear();
      }

      _nodes.Clear();
      _roots.Clear();
    }

    /// <summary>
    /// Whether <paramref name="to"/> can be reached from <paramref name="from"/> along successor links.
    /// </summary>
    private static bool IsReachable(GraphNode from, GraphNode to)
    {
      var visited = new HashSet<GraphNode>();
      var pending = new Stack<GraphNode>();
      pending.Push(from);
      while (pending.Count > 0)
      {
        var current = pending.Pop();
        if (current == to)
        {
          return true;
        }

        if (visited.Add(current))
        {
          foreach (var successor in current.Successors)
          {
            pending.Push(successor);
          }
        }
      }

      return false;
    }
  }
}
