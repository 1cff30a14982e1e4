using System;
using System.Collections;

// Represents an individual node.
// Nodes can have key / value properties or child nodes.
public class XMLNode : Hashtable
{
    // Returns a node list using a path.
    // Example:  parent>child
    public XMLNodeList GetNodeList(string path)
    {
        object o = GetObject(path);

        return o as XMLNodeList;
    }

    // Returns a single node using a path.
    // Example:  parent>child
    public XMLNode GetNode(string path)
    {
        object o = GetObject(path);

        return o as XMLNode;
    }

    // Returns a value using a path.
    // Example:  parent>child@childValue
    public string GetValue(string path)
    {
        object o = GetObject(path);

        return o as string;
    }

    private object GetObject(string path)
    {
        // A segment that follows a list is read as an index, as in "resources>0>string".
        string[] nodes = path.Split(new char[] { '>' });

        XMLNode parent = this;
        XMLNodeList parentList = null;
        bool nextIsArray = false;
        object o;

        for (int i = 0; i < nodes.Length; i++)
        {
            if (nextIsArray)
            {
                parent = (XMLNode)parentList[int.Parse(nodes[i])];
                o = parent;
                nextIsArray = false;
            }
            else
            {
                // A value that is not a list ends the walk here, and any remaining segments are
                // ignored.
                o = parent[nodes[i]];

                if (o is ArrayList)
                {
                    parentList = (XMLNodeList)(o as ArrayList);
                    nextIsArray = true;
                }
                else
                {
                    return o;
                }
            }
        }

        // A path that ends on a list returns the whole list, not one element.
        if (nextIsArray)
            return parentList;

        return parent;
    }
}

// An ArrayList is a list of the items in it can be of any type.
// This class simplifies the ArrayList class by makings it pretty to use.
public class XMLNodeList : ArrayList
{
    public XMLNode Pop()
    {
        // On an empty list the index is -1, so the ArrayList indexer throws.
        XMLNode item = (XMLNode)this[Count - 1];
        this.Remove(item);

        return item;
    }

    public int Push(XMLNode item)
    {
        this.Add (item);
        return this.Count;

    }
}
