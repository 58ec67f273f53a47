/*
 * Declares LLStack as an empty class with no fields or methods.
 */
namespace BrasaTor
{
    public class LLStack
    {
    }
}
