/*
 * Runs the EGAIS write-off steps for the draught-beer and packed-beer records given by their ids.
 */
using System;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Interfaces
{
    public interface ICreationBeerEgaisWriteOffActsManager
    {
        void CheckForEgaisSelectedDraughtBeerDocuments(params Guid[] ids);
        void CreatePackedBeerEgaisWriteOffActs(params Guid[] ids);
    }
}
