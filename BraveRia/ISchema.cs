/*
 * Pairs a node validator with a node creator behind one schema.
 */
namespace BraveRia
{
  public interface ISchema
  {
    IValidateNodes Validator { get; }
    ICreateNodes Creator { get; }
  }
}
