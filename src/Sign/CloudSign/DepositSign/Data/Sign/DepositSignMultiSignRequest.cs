using System.Collections.Generic;

namespace FenreNia.Sign.CloudSign.DepositSign.Data.Sign
{
    /// <summary>
    /// The batch sign adds one description per distinct hash, so N hashes are always sent with N
    /// descriptions in matching order. Both lists start empty rather than null, and the 250 limit
    /// is enforced by the caller.
    /// </summary>
    class DepositSignMultiSignRequest : DepositSignSignRequestBase
    {
        // operationDescriptions
        // List<String>
        // Массив строк, описывающих операции на естественном языке для отображения пользователю при подписи сообщения(например: "Выдача займа", "Погашение задолженности").
        // В массиве должен быть 1 значение для одного или нескольких hashes одного типа, либо НЕ менее N значений для N hashes. В первом случае все hashes будут иметь одинаковое
        // операционное описание.Операционные описания для остальных hashes будут иметь порядковый индекс, например: "Service transaction, sms# {0}".
        public List<string> operationDescriptions { get; set; } = new List<string>();

        // hashes
        // List<String>
        // Массив хэшей сообщений для создания электронной подписи.Хэш генерируется на клиентском устройстве на основании открытых данных через функцию EU_IFACE_PTR.HashData.
        // Хэш используется в операции sign для создания электронной подписи. Хэш действителен ограниченное время, однако рекомендуется использовать его немедленно после создания.
        // Максимальное количество для одной операции: 250.
        public List<string> hashes { get; set; } = new List<string>();
    }
}
