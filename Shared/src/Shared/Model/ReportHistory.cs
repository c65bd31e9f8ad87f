/*
 * Declares a public model class with no members.
 */
namespace Shared.Model
{
    public class ReportHistory
    {
    }
}
