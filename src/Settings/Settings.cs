using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using FenreNia.Data;
using NLog;


namespace FenreNia.Settings
{
  /// <summary>
  /// Конфигурация
  /// </summary>
  public class Settings
  {
    /// <summary>
    /// Имя папки хранилища
    /// </summary>
    [Obsolete]
    public string MediaTypeName { get; set; }

    /// <summary>
    /// Имя сертификата в хранилище
    /// </summary>
    [Obsolete]
    public string CaName { get; set; }

    /// <summary>
    /// Путь к файлу с ключом
    /// </summary>
    public string KeyFilePath { get; set; }

    /// <summary>
    /// Логин криптомодуля
    /// </summary>
    public string CryptoModuleLogin { get; set; }

    /// <summary>
    /// Индекс текущей учетной записи
    /// </summary>
    public int UserIndex { get; set; }

    /// <summary>
    /// Отключить использование OCSP-сервера
    /// </summary>
    public bool DisableUsingOcspServer { get; set; }

    /// <summary>
    /// Папка автоподписи (процесс пакетной подписи)
    /// </summary>
    public string AutoSignDirectory { get; set; }

    /// <summary>
    /// Учетные записи пользователей
    /// </summary>
    public List<UserData> Users { get; set; } = new List<UserData>();
  }
}
