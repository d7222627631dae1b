/*
 * A refactoring's verdict for a node; Impossible marks one that doesn't apply.
 */
namespace CoBrAs.Refactorers
{
    public enum ERefactoringRecommendation
    {
        Recommended,
        Sidegrade,
        Discouraged,
        Impossible,
        NoRecommendation,
    }
}
