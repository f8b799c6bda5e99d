using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Interfaces;
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;

/// <summary>
/// Неавторизованное действие
/// </summary>
/// <param name="message">Сообщение об ошибке</param>
public sealed class UnauthorizedException(string message)
    : Exception(message), ICallerResult;
