/*
 * Sends a ULD product on to a project or to a database and reports a DispatchStatus for each;
 * dispatchers are disposable.
 */
using System;
using UnifiedLuminaireDataTools.Abstract;

namespace LuminaireDataTools.Abstracts;

public interface IUldDispatcher : IDisposable
{
    DispatchStatus SendToProject(IUldProduct product);
    DispatchStatus SendToDatabase(IUldProduct product);
}
