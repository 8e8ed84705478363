/*
 * Platform contract for a login prompt that reports its LoginResult through a callback.
 */
using BrileRo.Models;
using System;

namespace BrileRo.Interfaces
{
    public interface IAlerts
    {
        void PromptForLogin(Action<LoginResult> onResultAction);
    }
}
