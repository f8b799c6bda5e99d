using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;

/// <summary>
/// Исключение при ошибке получения подписи
/// </summary>
/// <param name="ex">Исходное исключение</param>
public sealed class SignerException(Exception ex)
    : Exception(ex.Message, ex.InnerException);
