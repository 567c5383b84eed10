using System;
using System.Collections.Generic;

namespace Add.Interfaces
{
  public interface IWSDAL
  {
    /// <summary>
    /// This method stores in database old version of resource description.
    /// </summary>
    void StoreEvent(Guid id, string rd, string resource);

    void DeleteEvent(Guid id);

    /// <summary>
    /// This method loads to cash all actual resources from database.
    /// </summary>
    /// <returns>Returns collection: key - resource ID, value - resource metadata.</returns>
    Dictionary<string, string> InitFromDB();

    /// <summary>
    /// T appears in no parameter, so callers must name it explicitly, as in
    /// AddResource&lt;X&gt;(...).
    /// </summary>
    void AddResource<T>(Guid id, String metadata, string resource);

    ResourceDBEntity GetResource(Guid id);

    /// <summary>
    /// T is not inferable here either and must be given at every call.
    /// </summary>
    IEnumerable<ResourceDBEntity> GetAllResources<T>();

    IEnumerable<Guid> GetAllResourceIds<T>();

    IEnumerable<ResourceDBEntity> GetAllStCommands();

    void DeleteResource(Guid id);

    /// <summary>
    /// Separate updates exist for the resource body, its metadata and its commands; each one
    /// changes only its own part.
    /// </summary>
    void UpdateResource(Guid id, string resource);

    void UpdateResourceMetadata(Guid id, string metadata);

    void UpdateResourceCommands(Guid id, string command);

    void DeleteStCommandXML(string command);

    void StoreCommandXML(string command);
  }
}
