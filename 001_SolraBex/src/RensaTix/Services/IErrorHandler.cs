/*
 * Contract for one entry point that receives and handles exceptions.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace RensaTix.Services;

public interface IErrorHandler
{
    void HandleError(Exception ex);
}
