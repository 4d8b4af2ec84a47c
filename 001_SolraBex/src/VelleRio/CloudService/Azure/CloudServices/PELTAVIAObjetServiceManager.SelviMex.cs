/*
 * Wraps Azure Table Storage access for three tables: a per-user table keyed by user guid and
 * record guid, a main record table, and an item table. Each method gets a TableClient from the
 * shared tableServiceClient and runs one query, upsert or delete. Any exception is written to the
 * trace and turned into null or false. Single-row lookups collect every match and return the
 * first, or null. List lookups return an empty list when nothing matches and null only on failure.
 * Deleting a record cascades: items partitioned under its RowKey are removed depth-first, along
 * with the blob data their JSON refers to, and then the record row itself.
 */
namespace VelleRio.CloudService.Azure.CloudServices;

using global::Azure.Data.Tables;
using DravaRen.Data;
using VelleRio.CloudService.Azure.TableDataEntity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public partial class PELTAVIAObjetServiceManager
{
    /// <summary>
    /// The user's guid is the PartitionKey and the book's guid is the RowKey, so at most one row
    /// can match.
    /// </summary>
    public async Task<SelviMexUserDataEntity?> GetSelviMexUserDataEntityAsync(string userguid, string selvimexguid)
	{
		TableClient bookUserDataClient = tableServiceClient.GetTableClient(_selvimexuserdatatable);
        try{
		List<SelviMexUserDataEntity> entities = new List<SelviMexUserDataEntity>();
		// Both keys are in the filter, so at most one row comes back. It is still streamed into a
		// list and the first taken, which gives null when the row is absent.
		await foreach (SelviMexUserDataEntity entity in bookUserDataClient.QueryAsync<SelviMexUserDataEntity>(e => e.PartitionKey == userguid && e.RowKey == selvimexguid))
		{
			entities.Add(entity);
		}
		return entities.FirstOrDefault<SelviMexUserDataEntity>();}
		catch(Exception ex)
		{
			// A failed query is reported only as null, so callers cannot tell a missing row from
			// an error.
			System.Diagnostics.Trace.WriteLine(ex.Message??"");
		}
		return null;
    }
    public async Task<bool> SaveSelviMexUserDataEntityAsync(SelviMexUserDataEntity entity)
    {
        try{
        TableClient bookUserDataClient = tableServiceClient.GetTableClient(_selvimexuserdatatable);
        // With no mode given, upsert inserts the entity or merges it into an existing row with the
        // same PartitionKey and RowKey. Success returns true and any exception returns false.
        await bookUserDataClient.UpsertEntityAsync<SelviMexUserDataEntity>(entity);
            return true;}
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("SaveSelviMexDataEntityAsync =" + ex.Message);
            }
            return false;
    }

    public async Task<bool> DeleteSelviMexUserDataEntityAsync(SelviMexUserDataEntity entity)
    {
            try{
        TableClient bookUserDataClient = tableServiceClient.GetTableClient(_selvimexuserdatatable);
        // Only the two keys identify the row to delete; other property values on the passed entity
        // play no part.
        await bookUserDataClient.DeleteEntityAsync(entity.PartitionKey,entity.RowKey);
        return true;}
        catch(Exception ex)
        {
                System.Diagnostics.Trace.WriteLine("DeleteSelviMexDataEntity = " + ex.Message);
        }
        return false;
    }

    public async Task<SelviMexDataEntity?> GetSelviMexDataEntityByGuidAsync(string guid)
	{
		TableClient selviMexDataTableClient = tableServiceClient.GetTableClient(selvimexdatatable);
        try{
		List<SelviMexDataEntity> entities = new List<SelviMexDataEntity>();
		// Filters on RowKey alone, so the query spans every partition. If the same RowKey exists
		// under several PartitionKeys, the first row the service returns wins.
		await foreach (SelviMexDataEntity entity in selviMexDataTableClient.QueryAsync<SelviMexDataEntity>(e => e.RowKey == guid))
		{
			entities.Add(entity);
		}
		return entities.FirstOrDefault<SelviMexDataEntity>();}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine(ex.Message??"");
		}
		return null;
    }
    public async Task<SelviMexDataEntity?> GetSelviMexDataEntityAsync(string guid)
	{
		TableClient selviMexDataTableClient = tableServiceClient.GetTableClient(selvimexdatatable);
        try{
		List<SelviMexDataEntity> entities = new List<SelviMexDataEntity>();
		// MicroDocumentGuid is not a key, so the service must scan the table. Only the first
		// matching row is returned even if several carry the same value.
		await foreach (SelviMexDataEntity entity in selviMexDataTableClient.QueryAsync<SelviMexDataEntity>(e => e.MicroDocumentGuid == guid))
		{
			entities.Add(entity);
		}
		return entities.FirstOrDefault<SelviMexDataEntity>();}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine(ex.Message??"");
		}
		return null;
    }
    public async Task<SelviMexDataEntity?> GetSelviMexDataEntityByRowKeyAsync(string guid)
	{
		TableClient selviMexDataTableClient = tableServiceClient.GetTableClient(selvimexdatatable);
        try{
		List<SelviMexDataEntity> entities = new List<SelviMexDataEntity>();
		// Same RowKey-only query as GetSelviMexDataEntityByGuidAsync, with the same first-match
		// behaviour.
		await foreach (SelviMexDataEntity entity in selviMexDataTableClient.QueryAsync<SelviMexDataEntity>(e => e.RowKey == guid))
		{
			entities.Add(entity);
		}
		return entities.FirstOrDefault<SelviMexDataEntity>();}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine(ex.Message??"");
		}
		return null;
    }
    public async Task<List<SelviMexDataEntity>?> GetSelviMexDataEntityByUserIDAsync(string userid)
	{
		TableClient selviMexDataTableClient = tableServiceClient.GetTableClient(selvimexdatatable);
        try{
		List<SelviMexDataEntity> entities = new List<SelviMexDataEntity>();
		// A user's records share one partition, so this returns all of them. The list is empty for
		// a user with none.
		await foreach (SelviMexDataEntity entity in selviMexDataTableClient.QueryAsync<SelviMexDataEntity>(e => e.PartitionKey == userid))
		{
			entities.Add(entity);
		}
		return entities;}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine(ex.Message??"");
		}
		return null;
    }
    public async Task<List<SelviMexDataEntity>?> GetSelviMexDataEntityByMicroCodeAsync(string code)
	{
		TableClient selviMexDataTableClient = tableServiceClient.GetTableClient(selvimexdatatable);
        try{
		List<SelviMexDataEntity> entities = new List<SelviMexDataEntity>();
		// Ukey is an ordinary property, so any number of rows may match and all are returned.
		await foreach (SelviMexDataEntity entity in selviMexDataTableClient.QueryAsync<SelviMexDataEntity>(e => e.Ukey == code))
		{
			entities.Add(entity);
		}
		return entities;}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine(ex.Message??"");
		}
		return null;
    }
    public async Task<List<SelviMexDataEntity>?> GetSelviMexDataEntityByPELTAVIAObjetIndexingCodeAsync(string classcode, string code)
	{
		TableClient selviMexDataTableClient = tableServiceClient.GetTableClient(selvimexdatatable);
        try{
		List<SelviMexDataEntity> entities = new List<SelviMexDataEntity>();
		// Both codes must match. The overload below filters on the code alone, so it can also
		// return rows from other class codes.
		await foreach (SelviMexDataEntity entity in selviMexDataTableClient.QueryAsync<SelviMexDataEntity>(e => e.PELTAVIAObjetClassCode == classcode && e.PELTAVIAObjetCode == code))
		{
			entities.Add(entity);
		}
		return entities;}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine(ex.Message??"");
		}
		return null;
    }
    public async Task<List<SelviMexDataEntity>?> GetSelviMexDataEntityByPELTAVIAObjetIndexingCodeAsync(string code)
	{
		TableClient selviMexDataTableClient = tableServiceClient.GetTableClient(selvimexdatatable);
        try{
		List<SelviMexDataEntity> entities = new List<SelviMexDataEntity>();
		await foreach (SelviMexDataEntity entity in selviMexDataTableClient.QueryAsync<SelviMexDataEntity>(e => e.PELTAVIAObjetCode == code))
		{
			entities.Add(entity);
		}
		return entities;}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine(ex.Message??"");
		}
		return null;
    }
    public async Task<List<SelviMexDataEntity>?> GetSelviMexDataEntityAsync()
	{
		TableClient selviMexDataTableClient = tableServiceClient.GetTableClient(selvimexdatatable);
        try{
		List<SelviMexDataEntity> entities = new List<SelviMexDataEntity>();
		// With no filter, every row in the table is read into memory; the async enumerator fetches
		// the pages one after another.
		await foreach (SelviMexDataEntity entity in selviMexDataTableClient.QueryAsync<SelviMexDataEntity>())
		{
			entities.Add(entity);
		}
		return entities;}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine(ex.Message??"");
		}
		return null;
    }
    public async Task<bool> SaveSelviMexDataEntityAsync(SelviMexDataEntity entity)
    {
        try{
        TableClient selviMexDataTableClient = tableServiceClient.GetTableClient(selvimexdatatable);
        await selviMexDataTableClient.UpsertEntityAsync<SelviMexDataEntity>(entity);
        return true;}
        catch(Exception ex)
        {
                System.Diagnostics.Trace.WriteLine("SaveSelviMexDataEntityAsync =" + ex.Message);
        }
        return false;
    }
    public async Task<bool> DeleteSelviMexDataEntity(SelviMexDataEntity entity)
    {
        try{
        TableClient selviMexDataTableClient = tableServiceClient.GetTableClient(selvimexdatatable);
        await selviMexDataTableClient.DeleteEntityAsync(entity.PartitionKey,entity.RowKey);
        return true;}
        catch(Exception ex)
        {
                System.Diagnostics.Trace.WriteLine("DeleteSelviMexDataEntity = " + ex.Message);
        }
        return false;
    }
	public async Task<List<SelviMexDataItemEntity>?> GetSelviMexDataItemEntityAsync(string selvimexitemguid)
	{
		TableClient selviMexDataItemTableClient = tableServiceClient.GetTableClient(selvimexitemdatatable);
		try{
		List<SelviMexDataItemEntity> entities = new List<SelviMexDataItemEntity>();
		// Items are grouped by PartitionKey. In the delete cascade that key is the RowKey of the
		// parent record or of a parent item.
		await foreach (SelviMexDataItemEntity entity in selviMexDataItemTableClient.QueryAsync<SelviMexDataItemEntity>(e => e.PartitionKey == selvimexitemguid))
		{
			entities.Add(entity);
		}
		return entities;}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine(ex.Message??"");
		}
		return null;
		}
		public async Task<SelviMexDataItemEntity?> GetSelviMexDataItemEntityByRowkeyAsync(string guid)
		{
		TableClient selviMexDataItemTableClient = tableServiceClient.GetTableClient(selvimexitemdatatable);
			try{
		List<SelviMexDataItemEntity> entities = new List<SelviMexDataItemEntity>();
		// RowKey-only lookup across all item partitions; the first match is returned.
		await foreach (SelviMexDataItemEntity entity in selviMexDataItemTableClient.QueryAsync<SelviMexDataItemEntity>(e => e.RowKey == guid))
		{
			entities.Add(entity);
		}
		return entities.FirstOrDefault<SelviMexDataItemEntity>();
				}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine(ex.Message??"");
		}
		return null;
	}
	    public async Task<bool> SaveSelviMexDataItemEntityAsync(SelviMexDataItemEntity entity)
    {
        try{
        TableClient selviMexDataItemTableClient = tableServiceClient.GetTableClient(selvimexitemdatatable);
        await selviMexDataItemTableClient.UpsertEntityAsync<SelviMexDataItemEntity>(entity);
        return true;}
        catch(Exception ex)
        {
                System.Diagnostics.Trace.WriteLine("SaveSelviMexDataItemEntityAsync =" + ex.Message);
        }
        return false;
    }

    public async Task<bool> DeleteSelviMexDataItemEntityAsync(SelviMexDataItemEntity entity)
    {
        try{
        TableClient selviMexDataItemTableClient = tableServiceClient.GetTableClient(selvimexitemdatatable);
        await selviMexDataItemTableClient.DeleteEntityAsync(entity.PartitionKey,entity.RowKey);
        return true;}
        catch(Exception ex)
        {
                System.Diagnostics.Trace.WriteLine("DeleteSelviMexDataItemEntityAsync = " + ex.Message);
        }
        return false;
    }

	public async Task<bool> DeleteSelviMexAllDataItemEntityAsync(SelviMexDataEntity entity)
	{
	   try
		{
		// The record's direct children are the items whose PartitionKey equals the record's
		// RowKey. If this query fails it returns null, nothing is deleted and the method returns
		// false.
		List<SelviMexDataItemEntity>? selviMexDataItemEntityList = await GetSelviMexDataItemEntityAsync(entity.RowKey);
			if (selviMexDataItemEntityList != null){
				foreach (SelviMexDataItemEntity item in selviMexDataItemEntityList)
       			 {
					//delete pkey
           		    if ( entity.RowKey != item.RowKey )
					{
						// Each child's own children sit in the partition named by the child's
						// RowKey and are removed first. An item whose RowKey equals the parent key
						// is skipped here, because recursing on it would query the same partition
						// again without end.
						await DeleteSelviMexDataItemEntityNextAsync(item.RowKey);
					}
					//delete received databody if any
					DataItem? dataItem = JsonDataController.LoadDataFromJSON<DataItem>(item.Data + item.DataMore);
					// Data and DataMore are joined before parsing, so a JSON body split across the
					// two properties is read as one. Only when parsing yields a DataItem are its
					// property blobs removed from SelviMexDataContainer.
					if ( dataItem!=null)
					{
					await RemoveAllDataItemPropertyBlobDataAsync(SelviMexDataContainer, dataItem);
					}
					// The item row is deleted only after its descendants and blobs, so a failure
					// part-way leaves the row in place to be found again.
					await DeleteSelviMexDataItemEntityAsync(item);
       			 }
				//delete itself
				await DeleteSelviMexDataEntity(entity);
				// The inner delete calls return bools that are not checked. True therefore means
				// the sequence finished without an exception, not that every row or blob was
				// removed.
				return true;
			 }
   		}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine("DeleteSelviMexDataItemEntityAsync = " + ex.Message);
        }
        return false;	
	}

	public async Task<bool> DeleteSelviMexDataItemEntityNextAsync(string pkey)
	{
		try
		{
		// Repeats the record-level cascade one level down, with pkey as the parent key. For
		// example, item A with children in partition A has each child's partition emptied, then
		// each child deleted.
		List<SelviMexDataItemEntity>? selviMexDataItemEntityList = await GetSelviMexDataItemEntityAsync(pkey);
			if (selviMexDataItemEntityList != null){
				foreach (SelviMexDataItemEntity item in selviMexDataItemEntityList)
       			 {
					//delete pkey
           		    if ( pkey != item.RowKey )
					{
						await DeleteSelviMexDataItemEntityNextAsync(item.RowKey);
					}
					//delete received databody if any
					DataItem? dataItem = JsonDataController.LoadDataFromJSON<DataItem>(item.Data + item.DataMore);
					if ( dataItem!=null)
					{
					await RemoveAllDataItemPropertyBlobDataAsync(SelviMexDataContainer, dataItem);
					}
					await DeleteSelviMexDataItemEntityAsync(item);
       			 }
				// True once the child list was read, even if it was empty.
				return true;
			 }
   		}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine("DeleteSelviMexDataItemEntityAsync = " + ex.Message);
        }
        return false;
	}
	public async Task<bool> DeleteSelviMexDataItemEntityAsync(string rowkey)
	{
		try{
		// The item is found by RowKey alone, so the first match from any partition is the one
		// deleted.
		SelviMexDataItemEntity? selviMexDataItemEntity = await GetSelviMexDataItemEntityByRowkeyAsync(rowkey);
		if (selviMexDataItemEntity != null)
       		{
				// Items partitioned under this item's RowKey are removed before the item row
				// itself, through the entity overload below.
				await DeleteSelviMexDataItemEntityNextAsync(selviMexDataItemEntity.RowKey);
				await DeleteSelviMexDataItemEntityAsync(selviMexDataItemEntity);
				return true;
       		}
		}
		catch(Exception ex)
		{
				System.Diagnostics.Trace.WriteLine("DeleteSelviMexDataItemEntityAsync = " + ex.Message);
        }
        // Returns false both when no item has that RowKey and when a call throws.
        return false;
	}
	
}
