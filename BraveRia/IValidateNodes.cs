/*
 * Declares hooks for validating a node tree as it is walked, element by element.
 */
namespace BraveRia
{
  public interface IValidateNodes
  {
    void Starting();

    bool MoveToChild(ParseParams pp);

    bool StartElement(ParseParams pp);

    bool EndElement(ParseParams pp);

    void ReturnToParent();

    void Finishing();
  }
}
