/*
 * Adds one question key used to ask whether the special document list should be shown.
 */
using IS.DaldeNia.Platform.BLL.Consts;
namespace IS.DaldeNia.BLL.SpecialDocument.Consts
{
    public class QuestionConstsBLL : QuestionConsts
    {
        public const string ShowSpecialDocumentList = "ShowSpecialDocumentList";
    }
}
