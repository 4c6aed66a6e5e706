/*
 * Declares an empty internal class with no members.
 */
namespace MiteRia.Utils {
    internal class Autorizacion {
    }
}
