/*
 * Declares an empty argument class whose constructor sets nothing.
 */
namespace Zalvazo.CustomArgs
{
    public class MutantRegistryArgs
    {
        public MutantRegistryArgs()
        {
        }
    }
}
