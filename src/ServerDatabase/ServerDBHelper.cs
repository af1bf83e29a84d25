using System;
using System.Collections.Generic;
using System.Linq;
using RalreRix.Entities;
using RalreRix.DataContracts;
using DallatroUtils;
using AutoMapper;

namespace RalreRix.ServerDatabase
{
    /// <summary>
    /// Thin wrapper over authenticated JSON POST calls to the central server. Every call except
    /// login and ping sends the token in an "AuthenticationToken" header.
    /// </summary>
    public class ServerDBHelper
    {
        private DallatroUtils.WebHelper WebHelper = new DallatroUtils.WebHelper();

        /// <summary>
        /// Performs login on the server side.
        /// </summary>
        /// <param name="serviceUrl">The URL to the user account service.</param>
        /// <param name="remoteUserContract">The userContract to log in (using username and password).</param>
        /// <returns>Returns a RemoteUserContract with Success = true and an AuthenticationTicket if Login was successful.
        /// Reutrns a RemotUserContract with Success = false if login was not successful.</returns>
        public RemoteUserContract DoLogin(string serviceUrl, RemoteUserContract remoteUserContract)
        {
            // Login sends no token, since the ticket is what this call returns.
            return WebHelper.DoJsonPostRequest<RemoteUserContract, RemoteUserContract>(serviceUrl, remoteUserContract, string.Empty, string.Empty);
        }

        /// <summary>
        /// Gets a list of the server's users.
        /// </summary>
        /// <param name="serviceUrl">The url to the user account service.</param>
        /// <param name="databaseId">The ID of the database whose users to get.</param>
        /// <param name="token">The current user's authorization token.</param>
        /// <returns>Returns a collection of RemoteUserContracts.</returns>
        public List<RemoteUserContract> GetDatabaseUsers(string serviceUrl, Guid databaseId, string token)
        {
            return WebHelper.DoJsonPostRequest<CustomerDatabaseContract, List<RemoteUserContract>>(serviceUrl
                , new CustomerDatabaseContract()
                {
                    DatabaseId = databaseId
                }, "AuthenticationToken", token);
        }

        /// <summary>
        /// Sends the chosen database id to the server for the token's session and returns the
        /// server's bool reply.
        /// </summary>
        public bool SetDatabase(string serviceUrl, Guid databaseId, string token)
        {
            return WebHelper.DoJsonPostRequest<CustomerDatabaseContract, bool>(serviceUrl
                , new CustomerDatabaseContract() { DatabaseId = databaseId },
                "AuthenticationToken",
                token);
        }

        /// <summary>
        /// Performs logout for the given user.
        /// </summary>
        /// <param name="serviceUrl">The user account service URL.</param>
        /// <param name="token">The authorization token of the user to logout.</param>
        /// <returns>Returns a bool specifying if logout was successful.</returns>
        public bool DoLogout(string serviceUrl, string token)
        {
            // Nothing is posted; the token alone identifies the session to end.
            return WebHelper.DoJsonPostRequest<object, bool>(serviceUrl, null, "AuthenticationToken", token);
        }

        /// <summary>
        /// Unauthenticated; used only to see whether the server answers.
        /// </summary>
        public bool Ping(string serviceUrl)
        {
            return WebHelper.DoJsonPostRequest<object, bool>(serviceUrl, null, string.Empty, string.Empty);
        }

        /// <summary>
        /// Saves an entity on the server side.
        /// </summary>
        /// <typeparam name="T">The type of the entity to save.</typeparam>
        /// <param name="serviceUrl">The URL to the entity being saved' service.</param>
        /// <param name="entity">The entity to save</param>
        /// <param name="token">The current user's authentication token.</param>
        /// <returns>The ServerResponse indicating whether the save operation was successfull.</returns>
        public ServiceResponse SaveEntity<T>(string serviceUrl, T entity, string token)
        {
            // A mapper is configured anew on every call; every method returning ServiceResponse
            // does the same before mapping.
            IMapper mapper = new MapperConfiguration(cfg => cfg.CreateMap<ServiceResponseContract, ServiceResponse>()).CreateMapper();
            ServiceResponseContract contract = WebHelper.DoJsonPostRequest<T, ServiceResponseContract>(serviceUrl, entity, "AuthenticationToken", token);
            return mapper.Map<ServiceResponseContract, ServiceResponse>(contract);
        }

        /// <summary>
        /// Deletes an entity from the server side.
        /// </summary>
        /// <typeparam name="T">The type of the entity to delete.</typeparam>
        /// <param name="serviceUrl">The URL to the entity being saved' service.</param>
        /// <param name="entity">The entity to delete</param>
        /// <param name="token">The current user's authentication token.</param>
        /// <returns>The ServerResponse indicating whether the dele operation was successfull.</returns>
        public ServiceResponse DeleteEntity<T>(string serviceUrl, T entity, string token)
        {
            IMapper mapper = new MapperConfiguration(cfg => cfg.CreateMap<ServiceResponseContract, ServiceResponse>()).CreateMapper();
            ServiceResponseContract contract = WebHelper.DoJsonPostRequest<T, ServiceResponseContract>(serviceUrl, entity, "AuthenticationToken", token);
            return mapper.Map<ServiceResponseContract, ServiceResponse>(contract);
        }

        /// <summary>
        /// Gets a list of entities from the server side.
        /// </summary>
        /// <typeparam name="T">The type of entity that has been requested, must be of the same type as the ID list supplied.</typeparam>
        /// <param name="serviceUrl">The URL to the entity being requested's service.</param>
        /// <param name="idList">The list of entity IDs to retrieve from the server.</param>
        /// <param name="token">The current user's authentication token.</param>
        /// <returns>A collection of "T" with the requested entities.</returns>
        public T GetEntities<T>(string serviceUrl, List<Guid> idList, string token)
        {
            // T is the whole response type, typically a list of entities, not the element type.
            return WebHelper.DoJsonPostRequest<List<Guid>, T>(serviceUrl, idList, "AuthenticationToken", token);
        }

        /// <summary>
        /// Gets a sync table from the server after a given version.
        /// </summary>
        /// <param name="serviceUrl">The URL to the entity being requested's service.</param>
        /// <param name="minVersion">The minimum sync version to retrieve.</param>
        /// <param name="token">The current user's authentication token.</param>
        /// <returns>Returns a collection of SyncContracts for all updates performed to the server database after the supplied
        /// minimum version.</returns>
        public List<SyncContract> GetSync(string serviceUrl, int minVersion, string token)
        {
            // Only Version is filled in the posted contract; the server reads it as the lower
            // bound.
            return WebHelper.DoJsonPostRequest<SyncContract, List<SyncContract>>(serviceUrl, new SyncContract()
            {
                Version = minVersion
            }, "AuthenticationToken", token);
        }

        /// <summary>
        /// Gets the next version from the server's sequence table.
        /// </summary>
        /// <param name="serviceUrl">The URL to the entity being requested's service.</param>
        /// <param name="token">The current user's authentication token.</param>
        /// <returns>Returns the biggest version from the server's database.</returns>
        public int GetServerVersion(string serviceUrl, string token)
        {
            return WebHelper.DoJsonPostRequest<object, int>(serviceUrl, null, "AuthenticationToken", token);
        }
        
        /// <summary>
        /// Starts a new transaction on the server. Any saves or deletes that are performed after a transaction is commited,
        /// must be submitted to the server in order for the server to find the current transaction established. When the 
        /// transaction is committed, all changes will be added to the sync mechanism, all at once.
        /// </summary>
        /// <param name="serviceUrl">The URL of the main web service.</param>
        /// <param name="token">The current user's authentication token.</param>
        /// <returns>Returns a ServiceResponse indicating whether change tracking could be started.</returns>
        public ServiceResponse StartTransaction(string serviceUrl, string token)
        {
            // Saves and deletes sent with this token after this call belong to the server
            // transaction until CommitTransaction.
            IMapper mapper = new MapperConfiguration(cfg => cfg.CreateMap<ServiceResponseContract, ServiceResponse>()).CreateMapper();
            ServiceResponseContract contract = WebHelper.DoJsonPostRequest<object, ServiceResponseContract>(
                serviceUrl
                , null
                , "AuthenticationToken"
                , token);

            return mapper.Map<ServiceResponseContract, ServiceResponse>(contract);
        }
        
        /// <summary>
        /// Commits a server transaction.
        /// </summary>
        /// <param name="serviceUrl">The URL of the main web service.</param>
        /// <param name="token">The current user's authentication token.</param>
        /// <returns>Returns a ServiceResponse indicating whether commit was successful.</returns>
        public ServiceResponse CommitTransaction(string serviceUrl, string token)
        {
            IMapper mapper = new MapperConfiguration(cfg => cfg.CreateMap<ServiceResponseContract, ServiceResponse>()).CreateMapper();
            var contract = WebHelper.DoJsonPostRequest<object, ServiceResponseContract>(serviceUrl
                , null
                , "AuthenticationToken"
                , token
                );
            return mapper.Map<ServiceResponseContract, ServiceResponse>(contract);
        }
    }
}
