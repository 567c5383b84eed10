using SelraNix;

namespace Add.BlockTransferCore.SSBT
{
    /// <summary>
    /// Генератор APDU для ошибочных ситуаций
    /// </summary>
    public static class ErrorApduMaker
    {
        /// <summary>
        /// Сделать ReadResponse
        /// </summary>
        public static ReadResponseApdu ReadResponse(DataAccessResult errCode)
        {
            // Read and Write responses take no invoke id and carry a single specification with the
            // given code.
            return new ReadResponseApdu(new ReadResponseSpecification(errCode));
        }
        /// <summary>
        /// Сделать WriteResponse
        /// </summary>
        public static WriteResponseApdu WriteResponse(DataAccessResult errCode)
        {
            return new WriteResponseApdu(new WriteResponseSpecification(errCode));
        }
        /// <summary>
        /// Сделать GetResponse
        /// </summary>
        /// <param name="iip">Адрес, которому адресован ответ</param>
        /// <param name="errCode">Код ошибки</param>
        /// <param name="count">Количество вложенных данных в ответе. 
        /// &lt; 0 - ответ не содержит вложенных данных, 
        /// &gt;= 0 - значение соответствует числу вложенных данных в ответе.
        /// GetRequest.Normal|Response.Normal (без данных) &lt;=&gt; count = -1
        /// GetRequest.Next|Response.WithList &lt;=&gt; count &gt;= 0
        /// </param>
        /// <returns>Ответ - конкретный представитель GetResponse</returns>
        public static GetResponseApdu GetResponse(InvokeIdAndPriority iip, DataAccessResult errCode, int count)
        {
            // A negative count picks the Normal form with one result and no list. Zero or more
            // picks the WithList form, so a count of 0 yields a list response with no entries.
            if (count < 0)
            {
                return GetResponseNormal(iip, errCode);
            }
            return GetResponseWithList(iip, errCode, count);
        }
        /// <summary>
        ///  Сделать GetResponseNormal, который не содержит вложенных данных
        /// </summary>
        /// <param name="iip">Адрес, которому адресован ответ</param>
        /// <param name="errCode">Код ошибки</param>
        /// <returns>Ответ - экземпляр конкретного типа GetResponseNormal:GetResponse</returns>
        public static GetResponseNormalApdu GetResponseNormal(InvokeIdAndPriority iip, DataAccessResult errCode)
        {
            return new GetResponseNormalApdu(iip, new GetDataResult(errCode));
        }
        /// <summary>
        /// Сделать GetResponseWithList, который содержит count вложенных данных
        /// </summary>
        /// <param name="iip">Адрес, которому адресован ответ</param>
        /// <param name="errCode">Код ошибки</param>
        /// <param name="count">Количество вложенных данных в ответе</param>
        /// <returns>Ответ - экземпляр конкретного типа GetResponseWithList:GetResponse</returns>
        public static GetResponseWithListApdu GetResponseWithList(InvokeIdAndPriority iip, DataAccessResult errCode,
                                                                  int count)
        {
            // Every entry carries the same error; for count 3 the response holds three identical
            // GetDataResult items.
            var res = new GetResponseWithListApdu(iip);
            for (int i = 0; i < count; i++)
            {
                res.Results.Add(new GetDataResult(errCode));
            }
            return res;
        }
        /// <summary>
        /// Сделать SetResponse
        /// </summary>
        /// <param name="iip">Адрес, которому адресован ответ</param>
        /// <param name="errCode">Код ошибки</param>
        /// <param name="count">Количество вложенных данных в ответе. 
        /// &lt; 0 - ответ не содержит вложенных данных, 
        /// &gt;= 0 - значение соответствует числу вложенных данных в ответе.
        /// </param>
        /// <returns>Ответ - конкретный представитель SetResponse</returns>
        public static SetResponseApdu SetResponse(InvokeIdAndPriority iip, DataAccessResult errCode, int count)
        {
            // Same split as GetResponse: below zero gives the Normal form, zero or more gives a
            // list of count identical codes.
            if (count < 0)
            {
                return SetResponseNormal(iip, errCode);
            }
            return SetResponseWithList(iip, errCode, count);
        }
        /// <summary>
        ///  Сделать SetResponseNormal, который содержит 1 вложенные данные
        /// </summary>
        /// <param name="iip">Адрес, которому адресован ответ</param>
        /// <param name="errCode">Код ошибки</param>
        /// <returns>Ответ - экземпляр конкретного типа SetResponseNormal:SetResponse</returns>
        public static SetResponseNormalApdu SetResponseNormal(InvokeIdAndPriority iip, DataAccessResult errCode)
        {
            return new SetResponseNormalApdu(iip, errCode);
        }
        /// <summary>
        /// Сделать SetResponseWithList, который содержит count вложенных данных
        /// </summary>
        /// <param name="iip">Адрес, которому адресован ответ</param>
        /// <param name="errCode">Код ошибки</param>
        /// <param name="count">Количество вложенных данных в ответе</param>
        /// <returns>Ответ - экземпляр конкретного типа SetResponseWithList:SetResponse</returns>
        public static SetResponseWithListApdu SetResponseWithList(InvokeIdAndPriority iip, DataAccessResult errCode,
                                                                  int count)
        {
            var res = new SetResponseWithListApdu(iip);
            for (int i = 0; i < count; i++)
            {
                // Set results are added as the bare DataAccessResult, unlike Get, where each code
                // is wrapped in a GetDataResult.
                res.Results.Add(errCode);
            }
            return res;
        }
        /// <summary>
        /// Сделать ActionResponse
        /// </summary>
        /// <param name="iip">Адрес, которому адресован ответ</param>
        /// <param name="errCode">Код ошибки</param>
        /// <param name="count">Количество вложенных данных в ответе. 
        /// &lt; 0 - ответ не содержит вложенных данных, 
        /// &gt;= 0 - значение соответствует числу вложенных данных в ответе.
        /// </param>
        /// <returns>Ответ - конкретный представитель ActionResponse</returns>
        public static ActionResponseApdu ActionResponse(InvokeIdAndPriority iip, ActionResult errCode, int count)
        {
            // Same split as GetResponse. Each list entry wraps the code in its own
            // ActionResponseWithOptionalData.
            if (count < 0)
            {
                return ActionResponseNormal(iip, errCode);
            }
            return ActionResponseWithList(iip, errCode, count);
        }
        /// <summary>
        /// Сделать ActionResponseNormal, который содержит 1 вложенные данные
        /// </summary>
        /// <param name="iip">Адрес, которому адресован ответ</param>
        /// <param name="errCode">Код ошибки</param>
        /// <returns>Ответ - экземпляр конкретного типа ActionResponseNormal:ActionResponse</returns>
        public static ActionResponseNormalApdu ActionResponseNormal(InvokeIdAndPriority iip, ActionResult errCode)
        {
            return new ActionResponseNormalApdu(iip, new ActionResponseWithOptionalData(errCode));
        }
        /// <summary>
        /// Сделать ActionResponseWithList, который содержит count вложенных данных
        /// </summary>
        /// <param name="iip">Адрес, которому адресован ответ</param>
        /// <param name="errCode">Код ошибки</param>
        /// <param name="count">Количество вложенных данных в ответе</param>
        /// <returns>Ответ - экземпляр конкретного типа ActionResponseWithList:ActionResponse</returns>
        public static ActionResponseWithListApdu ActionResponseWithList(InvokeIdAndPriority iip, ActionResult errCode,
                                                                        int count)
        {
            var res = new ActionResponseWithListApdu(iip);
            for (int i = 0; i < count; i++)
            {
                res.Responses.Add(new ActionResponseWithOptionalData(errCode));
            }
            return res;
        }
    }
}
