/*
 * Declares an empty class with no fields, methods or behaviour at all.
 */
namespace garnoren
{
    class QualityCenter
    {
    }
}
