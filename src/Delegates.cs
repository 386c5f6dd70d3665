namespace lorreVik
{
    /// <summary>
    /// Делегат вызова метода обработки сообщения о переходе на следующий шаг передачи файла
    /// </summary>
    /// <param name="iMsgType">Тип сообщения</param>
    /// <param name="iMsgNumb">Номер сообщения</param>
    /// <param name="iCurUser">Номер получателя</param>
    internal delegate void callBackForWaiteMessage(string iMsgType, int iMsgNumb, int iCurUser);


}
