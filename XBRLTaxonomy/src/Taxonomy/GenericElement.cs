/*
 * Base node of the taxonomy tree, holding the owning taxonomy, the raw deserialized object, a
 * parent link and a child list. AddChild and RemoveChild update both sides of the link together.
 */
namespace XBRLTaxonomy.Taxonomy;

public class GenericElement : IElement, IParentChild
{
    public List<IParentChild> Children { get; } = new();

    public GenericElement(TaxonomyXBRL taxonomy, object element)
    {
        Taxonomy = taxonomy;
        ElementObject = element;
    }

    public IParentChild Parent { get; set; }
    public TaxonomyXBRL Taxonomy { get; private set; }
    public object ElementObject { get; private set; }

    public void AddChild(IParentChild newChild)
    {
        newChild.Parent = this;
        Children.Add(newChild);
    }

    public void RemoveChild(IParentChild newChild)
    {
        newChild.Parent = null;
        Children.Remove(newChild);
    }

    /// <summary>
    /// Starts at the direct parent and never tests the node itself. Returns the nearest ancestor of
    /// type T, or default (null for classes) when none exists.
    /// </summary>
    public T GetParentOfType<T>()
    {
        T parent = default;
        var element = Parent;
        while (element != null)
        {
            if (element is T item)
            {
                parent = item;
                break;
            }
            else
                element = element.Parent;
        }

        return parent;
    }

}
