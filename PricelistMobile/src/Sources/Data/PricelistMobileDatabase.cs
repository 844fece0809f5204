/*
 * Stores and reads a pricelist catalogue in a local SQLite file through one sqlite-net async
 * connection that every method shares. The constructor creates all ten tables before any other
 * member can be called, so the queries below can assume the tables exist. Rows are linked by
 * pricelist id. Navigation rows form a tree through sLevel1 to sLevel4 and carry an
 * iNavigationCode. Products sit under a navigation node through iLevel, and accessories, documents
 * and attributes sit under a product through sIntCode. Readers return tasks, while the clear,
 * attachment and constructor steps block with Wait, and most write methods rethrow failures as a
 * plain Exception whose message starts with the method name.
 */
namespace PricelistMobile.Sources.Data
{
    /// <summary>
    /// Pricelist Mobile Database
    /// </summary>
    public class PricelistMobileDatabase
    {
        /// <summary>
        /// The single connection used by every query and write; it is assigned once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly SQLite.SQLiteAsyncConnection oSQLiteAsyncConnection;

        /// <summary>
        /// The constructor returns only after each table exists, because every Wait blocks until
        /// that step finishes. Callers on a UI thread are held until all ten tables are ready.
        /// </summary>
        public PricelistMobileDatabase(string dbPath)
        {
            // sqlite-net opens the file lazily, so a bad path usually shows up in the first
            // CreateTableAsync below, as an AggregateException thrown by Wait.
            oSQLiteAsyncConnection = new SQLite.SQLiteAsyncConnection(dbPath);
            // CreateTableAsync creates the table if it is absent and leaves existing rows in
            // place, so repeated construction on the same file keeps its data.
            oSQLiteAsyncConnection.CreateTableAsync<UserProfileData>().Wait();
            oSQLiteAsyncConnection.CreateTableAsync<PricelistData>().Wait();
            oSQLiteAsyncConnection.CreateTableAsync<PricelistNavigationData>().Wait();
            oSQLiteAsyncConnection.CreateTableAsync<PricelistProductData>().Wait();
            oSQLiteAsyncConnection.CreateTableAsync<PricelistProductAccessoryData>().Wait();
            oSQLiteAsyncConnection.CreateTableAsync<PricelistProductAttributeData>().Wait();
            oSQLiteAsyncConnection.CreateTableAsync<PricelistDocumentData>().Wait();
            oSQLiteAsyncConnection.CreateTableAsync<PricelistAttachmentData>().Wait();
            oSQLiteAsyncConnection.CreateTableAsync<TranslationData>().Wait();
            oSQLiteAsyncConnection.CreateTableAsync<PricelistNavigationAttributeData>().Wait();
        }
        /// <summary>
        /// Clear pricelist table.
        /// </summary>
        public void ClearPricelistTable()
        {
            // Empties every pricelist-related table, including translations and mail attachments,
            // but leaves UserProfileData untouched. QueryAsync<int> is used only to run the DELETE
            // statements, and the empty result is discarded.
            oSQLiteAsyncConnection.QueryAsync<int>("DELETE FROM [PricelistData]").Wait();
            // Each delete waits for the one before it and none share a transaction, so a failure
            // part way through leaves the earlier tables already emptied and the exception
            // propagates as an AggregateException.
            oSQLiteAsyncConnection.QueryAsync<int>("DELETE FROM [PricelistNavigationData]").Wait();
            oSQLiteAsyncConnection.QueryAsync<int>("DELETE FROM [PricelistProductData]").Wait();
            oSQLiteAsyncConnection.QueryAsync<int>("DELETE FROM [PricelistProductAccessoryData]").Wait();
            oSQLiteAsyncConnection.QueryAsync<int>("DELETE FROM [PricelistProductAttributeData]").Wait();
            oSQLiteAsyncConnection.QueryAsync<int>("DELETE FROM [PricelistDocumentData]").Wait();
            oSQLiteAsyncConnection.QueryAsync<int>("DELETE FROM [PricelistAttachmentData]").Wait();
            oSQLiteAsyncConnection.QueryAsync<int>("DELETE FROM [TranslationData]").Wait();
            oSQLiteAsyncConnection.QueryAsync<int>("DELETE FROM [PricelistNavigationAttributeData]").Wait();
        }

        /// <summary>
        /// Clear pricelist table.
        /// </summary>
        public void ClearPricelistTable(int _iPricelistId)
        {
            // Deletes one pricelist's rows from eight tables. The id is an int formatted straight
            // into the SQL, for example 7 gives "WHERE iPricelistId = 7". The column is spelled
            // iPricelistId here and iPriceListId elsewhere, which still matches because SQLite
            // column names are case-insensitive.
            oSQLiteAsyncConnection.QueryAsync<int>(string.Format("DELETE FROM [PricelistData] WHERE iPricelistId = {0} ", _iPricelistId)).Wait();
            oSQLiteAsyncConnection.QueryAsync<int>(string.Format("DELETE FROM [PricelistNavigationData] WHERE iPricelistId = {0} ", _iPricelistId)).Wait();
            oSQLiteAsyncConnection.QueryAsync<int>(string.Format("DELETE FROM [PricelistProductData] WHERE iPricelistId = {0} ", _iPricelistId)).Wait();
            oSQLiteAsyncConnection.QueryAsync<int>(string.Format("DELETE FROM [PricelistProductAccessoryData] WHERE iPricelistId = {0} ", _iPricelistId)).Wait();
            oSQLiteAsyncConnection.QueryAsync<int>(string.Format("DELETE FROM [PricelistProductAttributeData] WHERE iPricelistId = {0} ", _iPricelistId)).Wait();
            oSQLiteAsyncConnection.QueryAsync<int>(string.Format("DELETE FROM [PricelistDocumentData] WHERE iPricelistId = {0} ", _iPricelistId)).Wait();
            oSQLiteAsyncConnection.QueryAsync<int>(string.Format("DELETE FROM [PricelistAttachmentData] WHERE iPricelistId = {0} ", _iPricelistId)).Wait();            
            // TranslationData is not in this list, because translations have no pricelist id, so
            // they survive a per-pricelist clear but not the full clear above.
            oSQLiteAsyncConnection.QueryAsync<int>(string.Format("DELETE FROM [PricelistNavigationAttributeData] WHERE iPricelistId = {0} ", _iPricelistId)).Wait();

        }

        #region PriceList
        /// <summary>
        /// Insert a pricelist
        /// </summary>
        /// <param name="oPricelistData"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task<int> InsertPricelist(PricelistData oPricelistData)
        {
            // The method is not async and returns the task directly. The catch therefore only sees
            // exceptions thrown while starting the insert. A failure inside the task reaches the
            // awaiting caller unwrapped, unlike the awaited insert methods below.
            try
            {

                return oSQLiteAsyncConnection.InsertAsync(oPricelistData);
            }
            catch (System.Exception ex)
            {
                // The new exception keeps only the message text built by Servant.GetErrorMessage,
                // not ex as an inner exception, so the original stack trace is lost here and in
                // the other wrappers.
                throw new System.Exception("PricelistMobileDatabase.InsertPricelist :" + Servant.GetErrorMessage(ex));
            }
        }
        #endregion 

        #region Pricelist
        /// <summary>
        /// Get List of Pricelist
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<PricelistData>> GetPricelists()
        {
            // Returns every pricelist row, or an empty list when the table is empty.
            return oSQLiteAsyncConnection.Table<PricelistData>().ToListAsync();
        }
        /// <summary>
        /// Get a pricelist
        /// </summary>
        /// <returns></returns>
        public System.Threading.Tasks.Task<PricelistData> GetPricelist(int _iPriceListId)
        {
            // Resolves to null when no row has this id.
            return oSQLiteAsyncConnection.Table<PricelistData>().Where(i => i.iPricelistId == _iPriceListId).FirstOrDefaultAsync();
        }

        #endregion

        #region PriceListNavigation
        /// <summary>
        /// Root nodes of the navigation tree for one pricelist. In SQLite, [sLevel1] &gt; '' keeps
        /// only non-empty, non-NULL values, while [sLevel2] = '' needs an actual empty string, so a
        /// row whose sLevel2 is NULL is not returned.
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<PricelistNavigationData>> GetNavigationFirstLevel(int _iPricelistId)
        {
            // Rows come back sorted by iNavigationOrder, which sets the menu order shown for the
            // first level.
            return oSQLiteAsyncConnection.QueryAsync<PricelistNavigationData>(string.Format("SELECT * FROM [PricelistNavigationData] WHERE [iPriceListId] = {0} AND [sLevel1] > '' And [sLevel2] = '' ORDER BY iNavigationOrder", _iPricelistId));
        }

        /// <summary>
        /// Get the pricelist navigation level
        /// </summary>
        /// <param name="_iPricelistId"></param>
        /// <param name="_iNavigationCode"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task<PricelistNavigationData> GetNavigationLevel(int _iPricelistId, int _iNavigationCode)
        {
            // Finds a single node by its code within one pricelist, or resolves to null.
            return oSQLiteAsyncConnection.Table<PricelistNavigationData>().Where(i => i.iPriceListId == _iPricelistId && i.iNavigationCode == _iNavigationCode).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Returns the children one level below the deepest given level. Level 3 and level 4 are
        /// considered only when level 2 is set. For example, pricelist 5 with levels "A", "B",
        /// null, null gives "... [iPriceListId] = 5 AND [sLevel1] = ? AND [sLevel2] = ? AND
        /// [sLevel3] &gt; '' AND [sLevel4] = '' ORDER BY iNavigationOrder" with parameters ["A",
        /// "B"].
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<PricelistNavigationData>> GetNavigationLevel(int _iPricelistId, string _sLevel1, string _sLevel2, string _sLevel3, string _sLevel4)
        {
            // Parameters are appended in the same order their ? placeholders are added to the SQL,
            // so the two must stay in step when a condition is added or moved.
            System.Collections.Generic.List<object> lstParameters = new System.Collections.Generic.List<object>();
            string sqlRequest = string.Format(" SELECT * FROM [PricelistNavigationData] WHERE [iPriceListId] = {0} ", _iPricelistId);
            // Level 1 is an optional filter. When it is empty, second-level rows of every branch
            // are returned.
            if (!string.IsNullOrEmpty(_sLevel1))
            {
                sqlRequest += " AND [sLevel1] = ? ";
                lstParameters.Add(_sLevel1);
            }

            if (!string.IsNullOrEmpty(_sLevel2))
            {
                sqlRequest += " AND [sLevel2] = ? ";
                lstParameters.Add(_sLevel2);

                if (!string.IsNullOrEmpty(_sLevel3))
                {
                    sqlRequest += " AND [sLevel3] = ? ";
                    lstParameters.Add(_sLevel3);

                    // When all four levels are given, the result is the exact node or nodes at
                    // that path.
                    if (!string.IsNullOrEmpty(_sLevel4))
                    {
                        sqlRequest += " AND [sLevel4] = ? ";
                        lstParameters.Add(_sLevel4);
                    }
                    else
                    {
                        // Only level 4 is tested here, because a row that has a fourth level is
                        // below the given third-level node.
                        sqlRequest += " AND [sLevel4] > '' ";
                    }
                }
                else
                {
                    // Selects third-level rows: sLevel3 must be non-empty and sLevel4 must be an
                    // empty string, which excludes both the level-two parent and deeper nodes.
                    sqlRequest += " AND [sLevel3] > '' ";
                    sqlRequest += " AND [sLevel4] = '' ";
                }
            }
            else
            {
                // Selects second-level rows under the optional level 1, and excludes deeper rows
                // by requiring sLevel3 to be an empty string.
                sqlRequest += " AND [sLevel2] > '' ";
                sqlRequest += " AND [sLevel3] = '' ";
            }
            sqlRequest += " ORDER BY iNavigationOrder ";
            return oSQLiteAsyncConnection.QueryAsync<PricelistNavigationData>(sqlRequest, lstParameters.ToArray());
        }

        /// <summary>
        /// Return true if found a product in pricelist navigation data
        /// </summary>
        /// <param name="_oPricelistNavigationData"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<bool> HasProducts(PricelistNavigationData _oPricelistNavigationData)
        {
            // check if navigation has Products
            if (await oSQLiteAsyncConnection.Table<PricelistProductData>().Where(i => i.iPriceListId == _oPricelistNavigationData.iPriceListId && i.iLevel == _oPricelistNavigationData.iNavigationCode).CountAsync() > 0)
            {
                // A product belongs to a node when its iLevel equals the node's iNavigationCode
                // within the same pricelist, so a count of at least one means the node leads to a
                // product list.
                return true;
            }
            return false;
        }

        #endregion

        #region PricelisNavigationAttribute

        public System.Threading.Tasks.Task<PricelistNavigationAttributeData> GetNavigationAttributeData(int _iPricelistId, int _iNavigationCode)
        {
           // Resolves to the first attribute row for this navigation node, or to null when the
           // node has none.
           return  oSQLiteAsyncConnection.Table<PricelistNavigationAttributeData>().Where(i => i.iPricelistId == _iPricelistId && i.iNavigationCode == _iNavigationCode).FirstOrDefaultAsync();
        }

        #endregion

        #region PriceListProduct
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<PricelistProductData>> GetProducts(PricelistNavigationData _oPricelistNavigationData)
        {
            // Uses the same link as HasProducts (iLevel equals iNavigationCode) and sorts by
            // iProductOrder. Both ids are ints formatted into the SQL.
            return await oSQLiteAsyncConnection.QueryAsync<PricelistProductData>(string.Format("SELECT * FROM [PricelistProductData] WHERE [iPriceListId] = {0} AND [iLevel] = {1} order by [iProductOrder] ", _oPricelistNavigationData.iPriceListId, _oPricelistNavigationData.iNavigationCode));
        }

        /// <summary>
        /// Get product from in code
        /// </summary>
        public System.Threading.Tasks.Task<PricelistProductData> GetProduct(string _sAccessory)
        {
            // Matches sIntCode across all pricelists with no pricelist filter. If several
            // pricelists contain the code, any one of those rows may be returned, and null is
            // returned when there is none.
            return oSQLiteAsyncConnection.Table<PricelistProductData>().Where(i => i.sIntCode == _sAccessory).FirstOrDefaultAsync();
        }
        #endregion

        #region PriceListProductAttribute
        /// <summary>
        /// Get the product attribut
        /// </summary>
        /// <param name="_iPricelistId"></param>
        /// <param name="_sIntCode"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<PricelistProductAttributeData> GetProductAttributes(int _iPricelistId, string _sIntCode)
        {
            // Resolves to the single attribute row for a product code in one pricelist, or to
            // null.
            return await oSQLiteAsyncConnection.Table<PricelistProductAttributeData>().Where(i => i.sIntCode == _sIntCode && i.iPriceListId == _iPricelistId).FirstOrDefaultAsync();
        }

        #endregion

        #region Search Product
        /// <summary>
        ///  Search a product with a code
        /// </summary>
        /// <param name="_iPricelistId"></param>
        /// <param name="_sValueToSearch"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<PricelistProductData>> SearchProduct(int _iPricelistId, string _sValueToSearch)
        {
            // A null search becomes an empty string. The pattern is then '%%', which matches any
            // non-NULL value, so the search returns every product of the pricelist that has at
            // least one of the four columns filled.
            string sValue = _sValueToSearch ?? string.Empty;
            // The same value is bound four times, once for each ?, and wrapped in % on both sides
            // to find a substring. SQLite LIKE ignores ASCII case by default, and any % or _ typed
            // by the user acts as a wildcard. No ORDER BY is given, so the result order is not
            // fixed.
            return await oSQLiteAsyncConnection.QueryAsync<PricelistProductData>(string.Format("SELECT * FROM [PricelistProductData] WHERE [iPriceListId] = {0} AND ( [sIntCode] LIKE '%' || ? || '%' OR [sDescription] LIKE '%' || ? || '%' OR [sCommModel] LIKE '%' || ? || '%' OR [sFactModel] LIKE '%' || ? || '%' )", _iPricelistId), sValue, sValue, sValue, sValue);

        }

        /// <summary>
        /// Included accessories are the rows with bOptional = 0. Their sIntCode is compared with
        /// the parent product's code, and a null code is bound as an empty string, so it matches no
        /// NULL rows.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> HasIncludedAccessory(PricelistProductData oPricelistProductData)
        {
            // COUNT(*) always yields one row, so ExecuteScalarAsync returns 0 rather than null
            // when nothing matches.
            if (await oSQLiteAsyncConnection.ExecuteScalarAsync<int>(string.Format("SELECT COUNT(*) FROM [PricelistProductAccessoryData] WHERE [bOptional] = 0 AND [iPriceListId] = {0} AND [sIntCode] = ? ", oPricelistProductData.iPriceListId), oPricelistProductData.sIntCode ?? string.Empty) > 0)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Lists the rows that HasIncludedAccessory counts, using the same filter, in no fixed
        /// order.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<PricelistProductAccessoryData>> GetIncludedAccessory(PricelistProductData _oPricelistProductData)
        {
            return await oSQLiteAsyncConnection.QueryAsync<PricelistProductAccessoryData>(string.Format("SELECT * FROM [PricelistProductAccessoryData] WHERE [bOptional] = 0 AND [iPriceListId] = {0} AND [sIntCode] = ? ", _oPricelistProductData.iPriceListId), _oPricelistProductData.sIntCode ?? string.Empty);
        }

        /// <summary>
        /// Optional accessories are the rows with bOptional = 1; otherwise this is the same query
        /// as HasIncludedAccessory.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> HasOptionalAccessory(PricelistProductData oPricelistProductData)
        {
            if (await oSQLiteAsyncConnection.ExecuteScalarAsync<int>(string.Format("SELECT COUNT(*) FROM [PricelistProductAccessoryData] WHERE [bOptional] = 1 AND [iPriceListId] = {0} AND [sIntCode] = ? ", oPricelistProductData.iPriceListId), oPricelistProductData.sIntCode ?? string.Empty) > 0)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Get the list of all accessories
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<PricelistProductAccessoryData>> GetOptionalAccessory(PricelistProductData _oPricelistProductData)
        {
            // Lists the rows that HasOptionalAccessory counts, using the same filter.
            return await oSQLiteAsyncConnection.QueryAsync<PricelistProductAccessoryData>(string.Format("SELECT * FROM [PricelistProductAccessoryData] WHERE [bOptional] = 1 AND [iPriceListId] = {0} AND [sIntCode] = ? ", _oPricelistProductData.iPriceListId), _oPricelistProductData.sIntCode ?? string.Empty);
        }

        /// <summary>
        /// Documents are linked to a product only by pricelist id and sIntCode, with a null code
        /// treated as an empty string.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> HasDocuments(PricelistProductData oPricelistProductData)
        {
            if (await oSQLiteAsyncConnection.ExecuteScalarAsync<int>(string.Format("SELECT COUNT(*) FROM [PricelistDocumentData] WHERE  [iPriceListId] = {0} AND [sIntCode] = ? ", oPricelistProductData.iPriceListId), oPricelistProductData.sIntCode ?? string.Empty) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the list of documents
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<PricelistDocumentData>> GetDocuments(PricelistProductData _oPricelistProductData)
        {
            // Lists the rows that HasDocuments counts, in no fixed order.
            return await oSQLiteAsyncConnection.QueryAsync<PricelistDocumentData>(string.Format("SELECT * FROM [PricelistDocumentData] WHERE [iPriceListId] = {0} AND [sIntCode] = ? ", _oPricelistProductData.iPriceListId), _oPricelistProductData.sIntCode ?? string.Empty);
        }
        #endregion


        #region 
        /// <summary>
        /// Insert a pricelist navigation in database. Return table id
        /// </summary>
        /// <param name="_oPricelistNavigationData">Object to insert</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> InsertPricelistNavigation(PricelistNavigationData _oPricelistNavigationData)
        {
            // Awaiting inside try means a failure during the insert itself is caught and rethrown
            // with this method's name, which is not the case in InsertPricelist.
            try
            {
                // The value returned is whatever sqlite-net InsertAsync reports for the inserted
                // row.
                return await oSQLiteAsyncConnection.InsertAsync(_oPricelistNavigationData);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.InsertPricelistNavigation :" + Servant.GetErrorMessage(ex));
            }
        }


        /// <summary>
        /// Insert a pricelist navigation attribute in database. Return table id
        /// </summary>
        /// <param name="_oPricelistNavigationAttributeData">Object to insert</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> InsertPricelistNavigationAttribute(PricelistNavigationAttributeData _oPricelistNavigationAttributeData)
        {
            try
            {
                // Same wrapping as InsertPricelistNavigation.
                return await oSQLiteAsyncConnection.InsertAsync(_oPricelistNavigationAttributeData);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.InsertPricelistNavigationAttribute :" + Servant.GetErrorMessage(ex));
            }
        }

        /// <summary>
        /// Insert a pricelist product in database. Return table id
        /// </summary>
        /// <param name="_oPricelistProductData">Object to insert</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> InsertPricelistProduct(PricelistProductData _oPricelistProductData)
        {
            try
            {
                // Same wrapping as InsertPricelistNavigation.
                return await oSQLiteAsyncConnection.InsertAsync(_oPricelistProductData);

            }
            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.InsertPricelistProduct :" + Servant.GetErrorMessage(ex));
            }
        }

        /// <summary>
        /// Insert a pricelist product Accessory in database. Return table id
        /// </summary>
        /// <param name="_oPricelistProductAccessoryData">Object to insert</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> InsertPricelistProductAccessory(PricelistProductAccessoryData _oPricelistProductAccessoryData)
        {
            try
            {
                // Same wrapping as InsertPricelistNavigation.
                return await oSQLiteAsyncConnection.InsertAsync(_oPricelistProductAccessoryData);

            }
            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.InsertPricelistProductAccessory :" + Servant.GetErrorMessage(ex));
            }
        }

        /// <summary>
        /// Insert a pricelist product Attribute in database. Return table id
        /// </summary>
        /// <param name="_oPricelistProductAttributeData">Object to insert</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> InsertPricelistProductAttribute(PricelistProductAttributeData _oPricelistProductAttributeData)
        {
            try
            {
                // Same wrapping as InsertPricelistNavigation.
                return await oSQLiteAsyncConnection.InsertAsync(_oPricelistProductAttributeData);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.InsertPricelistProductAttribute :" + Servant.GetErrorMessage(ex));
            }
        }

        /// <summary>
        /// Insert a pricelist product Document in database. Return table id
        /// </summary>
        /// <param name="_oPricelistDocumentData">Object to insert</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> InsertPricelistDocument(PricelistDocumentData _oPricelistDocumentData)
        {
            try
            {
                // Same wrapping as InsertPricelistNavigation.
                return await oSQLiteAsyncConnection.InsertAsync(_oPricelistDocumentData);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.InsertPricelistDocument :" + Servant.GetErrorMessage(ex));
            }
        }

        /// <summary>
        /// Insert a translation in database. Return table id
        /// </summary>
        /// <param name="_oTranslationData">Object to insert</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> InsertTranslation(TranslationData _oTranslationData)
        {
            try
            {
                // Same wrapping as InsertPricelistNavigation.
                return await oSQLiteAsyncConnection.InsertAsync(_oTranslationData);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.InsertTranslation :" + Servant.GetErrorMessage(ex));
            }
        }

        /// <summary>
        /// Delete a translation in database.
        /// </summary>
        /// <param name="_oTranslationData">Object to delete</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<bool> DeleteTranslation(TranslationData _oTranslationData)
        {
            try
            {
                // A translation is identified by the pair of id and language code. A null in
                // either is bound as an empty string, so rows whose column is NULL are not
                // deleted.
                await oSQLiteAsyncConnection.QueryAsync<int>("DELETE FROM [TranslationData] WHERE [sTransationId] = ? AND [sLanguageCode] = ?", _oTranslationData.sTransationId ?? string.Empty, _oTranslationData.sLanguageCode ?? string.Empty);

            }
            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.DeleteTranslation :" + Servant.GetErrorMessage(ex));
            }
            // The result is true whenever the statement runs without error, even when no row
            // matched.
            return true;
        }
        #endregion

        #region Translation
        /// <summary>
        /// Get the list of all translations
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.List<TranslationData>> GetTranslations()
        {
            // Returns every translation for every language, or an empty list.
            return oSQLiteAsyncConnection.Table<TranslationData>().ToListAsync();
        }

        #endregion
        #region UserProfile

        /// <summary>
        /// Get the user profile for a user
        /// </summary>
        /// <param name="_sUserName"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task<UserProfileData> GetUserProfile(string _sUserName)
        {
            // Exact match on sUserName. The method resolves to null for an unknown user.
            return oSQLiteAsyncConnection.Table<UserProfileData>().Where(i => i.sUserName == _sUserName).FirstOrDefaultAsync();
        }

        #endregion

        #region Mail Attachment 
        /// <summary>
        /// Insert attachment for email
        /// </summary>
        public void InsertAttachment(PricelistAttachmentData _oPricelistAttachmentData)
        {
            try
            {
                // Blocks until the row is written. A failure arrives as the AggregateException
                // from Wait, and its message is what gets wrapped.
                oSQLiteAsyncConnection.InsertAsync(_oPricelistAttachmentData).Wait();
            }

            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.InsertAttachment :" + Servant.GetErrorMessage(ex));
            }
        }

        /// <summary>
        /// Delete attachment for email
        /// </summary>
        /// <param name="_oPricelistAttachmentData"></param>
        public void DeleteAttachment(PricelistAttachmentData _oPricelistAttachmentData)
        {
            try
            {
                // sqlite-net deletes by the object's primary key, so only the key value of the
                // argument matters here.
                oSQLiteAsyncConnection.DeleteAsync(_oPricelistAttachmentData).Wait();
            }

            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.DeleteAttachment :" + Servant.GetErrorMessage(ex));
            }
        }

        /// <summary>
        /// Delete all attachments for an email
        /// </summary>
        public void DeleteAllAttachment()
        {
            try
            {
                // Removes every pending attachment at once. ClearPricelistTable also empties this
                // table.
                oSQLiteAsyncConnection.QueryAsync<int>("DELETE FROM [PricelistAttachmentData]").Wait();

            }
            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.DeleteAllAttachment :" + Servant.GetErrorMessage(ex));
            }
        }

        public async System.Threading.Tasks.Task<System.Collections.Generic.List<PricelistAttachmentData>> GetMailAattachments()
        {
            // Returns all stored attachment rows, or an empty list.
            return await oSQLiteAsyncConnection.Table<PricelistAttachmentData>().ToListAsync();
        }
        #endregion

        #region Save
        /// <summary>
        /// Save UserProfileData in Database
        /// </summary>
        /// <returns>The number of rows inserted.</returns>
        /// <param name="_oUserProfileData">UserProfile.</param>
        public async System.Threading.Tasks.Task<int> SaveUserProfile(UserProfileData _oUserProfileData)
        {
            try
            {
                // Deleting by primary key first and then inserting replaces an existing profile;
                // deleting a missing row is harmless. The two steps are not in one transaction, so
                // if the insert fails, the old profile is already gone.
                await oSQLiteAsyncConnection.DeleteAsync(_oUserProfileData);
                // The result of the insert is returned, so the value reflects only the new row.
                return await oSQLiteAsyncConnection.InsertAsync(_oUserProfileData);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("PricelistMobileDatabase.SaveUserProfile :" + Servant.GetErrorMessage(ex));
            }
        }


        #endregion

        #region Count
        /// <summary>
        /// Count the pricelists in database.
        /// </summary>
        /// <returns>The pricelist number.</returns>
        public System.Threading.Tasks.Task<int> CountPricelist()
        {
            // Counts every pricelist row; 0 means nothing has been stored yet.
            return oSQLiteAsyncConnection.Table<PricelistData>().CountAsync();
        }
        #endregion
    }
}
