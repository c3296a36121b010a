/*
 * Carries validation and save outcomes between the business layer and the client, including
 * questions the user must answer before an operation can go on. A validation run collects errors
 * in ValidateResult, joining each new message to the earlier ones line by line. It adds questions
 * through IsTrueAnswerOrAddQuestion, which looks for the question's Id in the result's own list
 * and adds the question only when no entry with that Id exists yet. The parameter classes carry
 * the client's answers in Questions. ResultSave reports a save, with the saved object in Item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.DaldeNia.Platform.Core.Data;
using IS.DaldeNia.Platform.Core.Data.Enum;

namespace IS.DaldeNia.Platform.BLL.Common
{
    public enum MessageType
    {
        Information,
        Error,
        platformControl
    }

    public enum MessageTypeIcon
    {
        Question,
        Warning
    }

    /// <summary>
    /// Вопрос пользователю; ответ возвращается клиентом под тем же Id
    /// </summary>
    public class QuestionMessage
    {
        public QuestionMessage(int id, string text)
        {
            Id = id;
            Text = text;
        }

        public int Id { get; set; }
        public string Text { get; set; }
        public bool QuestionResult { get; set; }
        public string Action { get; set; }
        /// <summary>
        /// Defaults to Question, the zero member, unless it is set. QuestionResult likewise starts
        /// false.
        /// </summary>
        public MessageTypeIcon Icon { get; set; }
    }

    public class ValidateResult
    {
        public bool IsValidate { get; set; }
        public string Message { get; set; }
        public MessageType MessageType { get; set; }
        public List<QuestionMessage> Questions { get; set; }

        public void AddError(string message, MessageType messageType = MessageType.Error)
        {
            IsValidate = false;
            // Adding "A" and then "B" gives "A", a newline, then "B". A null or empty Message
            // takes the new text as it is.
            Message = string.IsNullOrEmpty(Message) ? message : Message + Environment.NewLine + message;
            // The last call wins, so a later Information replaces the type of an earlier Error
            // while IsValidate stays false.
            MessageType = messageType;
        }

        public void AddQuestion(int id, string text, bool questionResult, string action, MessageTypeIcon icon)
        {
            AddQuestion(new QuestionMessage(id, text) { QuestionResult = questionResult, Action = action, Icon = icon });
        }

        /// <summary>
        /// Questions starts null and the list is created on the first add, so readers must expect
        /// null when no question was added.
        /// </summary>
        internal void AddQuestion(QuestionMessage question)
        {
            (Questions ?? (Questions = new List<QuestionMessage>())).Add(question);
        }
    }

    public static class ValidateResultCheckQuery
    {
        /// <summary>
        /// true, если на вопрос уже ответили "да"; если вопрос еще не задавался, он добавляется в результат
        /// </summary>
        public static bool IsTrueAnswerOrAddQuestion(ValidateResult result, QuestionMessage question)
        {
            // When Questions is null, answer is null and the question is added. A match by Id
            // counts as already asked, whatever its QuestionResult is.
            QuestionMessage answer = result.Questions?.FirstOrDefault(x => x.Id == question.Id);
            if (answer == null)
                result.AddQuestion(question);
            // Gives true only when a matching entry exists with QuestionResult true. A newly added
            // question gives false, and so does an entry answered no.
            return answer?.QuestionResult == true;
        }

        /// <summary>
        /// Задавался ли уже вопрос с данным Id
        /// </summary>
        public static bool IsExistsQuestion(this IEnumerable<QuestionMessage> questions, int id)
        {
            // A null sequence makes Any throw ArgumentNullException, unlike the null-tolerant
            // lookup above.
            return questions.Any(x => x.Id == id);
        }
    }
}

namespace IS.DaldeNia.Platform.BLL.Param
{
    using IS.DaldeNia.Platform.BLL.Common;

    /// <summary>
    /// Questions starts as an empty list, not null, so a new instance passes no answers.
    /// </summary>
    public class BaseParamValidate
    {
        /// <summary>
        /// Ответы пользователя на заданные ранее вопросы
        /// </summary>
        public List<QuestionMessage> Questions { get; set; } = new List<QuestionMessage>();
    }

    public class BaseParamValidateFromParamQueryHTTP : BaseParamValidate
    {
    }

    /// <summary>
    /// Строка параметров запроса клиента
    /// </summary>
    public class QueryParamDeserialize
    {
        public QueryParamDeserialize(string query)
        {
            Query = query;
        }

        public string Query { get; }
    }

    public class SpecialProductionRequestParamValidate : BaseParamValidate
    {
        public Platform.Data.Types.ReceiptInvoiceWayBillType Type { get; set; }
    }

    public class IssueSpecialDocumentBlockParamValidate : BaseParamValidate
    {
        public ExecuteType ExecuteType { get; set; }
        public InspectorateReceiptInvoiceWaybill ReceiptInvoiceWaybill { get; set; }
        public InspectorateSpecialDocumentBlock OldBlockState { get; set; }
    }
}

namespace IS.DaldeNia.Platform.BLL.Data
{
    /// <summary>
    /// Values start at 1, so the default value 0 is not a member.
    /// </summary>
    public enum StateSpecialDocumentPlatform
    {
        InInspectorate = 1,
        TransferedToInspectorate = 2
    }
}

namespace IS.DaldeNia.Platform.BLL.Consts
{
    /// <summary>
    /// Базовый класс констант-ключей вопросов
    /// </summary>
    public class QuestionConsts
    {
    }
}

namespace IS.DaldeNia.Platform.BLL
{
    using IS.DaldeNia.Platform.BLL.Common;

    public class ResultSave
    {
        public bool IsSaved { get; set; }
        public string Message { get; set; }
        public MessageType MessageType { get; set; }
        public List<QuestionMessage> Questions { get; set; }
        /// <summary>
        /// Сохраненный объект
        /// </summary>
        public object Item { get; set; }

        /// <summary>
        /// Unlike ValidateResult.AddError, this replaces Message instead of appending to it, and it
        /// leaves Item and Questions unchanged.
        /// </summary>
        public void SetError(string message)
        {
            IsSaved = false;
            Message = message;
            MessageType = MessageType.Error;
        }
    }
}
