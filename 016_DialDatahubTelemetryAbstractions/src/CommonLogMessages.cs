/*
 * Turns recurring application events into ILogger extension calls, each of which writes one
 * structured entry with a fixed message template at a fixed level. Every method first asks the
 * logger whether its level is enabled and returns without formatting anything otherwise. At each
 * call site the compiler fills the trailing memberName and lineNumber parameters, and every
 * template ends with them, so each entry names where it came from. Methods that take an exception
 * skip writing when IsAlreadyLogged reports true and call MarkAsLogged after writing. The class
 * holds no state, so its methods can be called in any order.
 */
using System;
using System.Runtime.CompilerServices;
using Dial.Datahub.Telemetry.Abstractions.Extensions;
using Microsoft.Extensions.Logging;

namespace Dial.Datahub.Telemetry.Abstractions;

/// <summary>
/// Provides common log message templates for consistent logging.
/// All methods automatically include caller member name and line number for debugging.
/// </summary>
public static class CommonLogMessages
{
    #region Application Lifecycle

    /// <summary>
    /// As an extension method called from other code, the compiler substitutes the caller's method
    /// name and source line for memberName and lineNumber when they are omitted. Passing either
    /// argument explicitly overrides the compiler's value.
    /// </summary>
    public static void ApplicationStarting(
        this ILogger logger,
        string version,
        string environment,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        // The IsEnabled guard skips building the argument array, and boxing value-type arguments
        // such as lineNumber, when the level is filtered out.
        if (logger.IsEnabled(LogLevel.Information))
        {
            // Placeholders bind to arguments by position, not by name. The four values must stay
            // in the same order as {Version}, {Environment}, {MemberName} and {LineNumber};
            // reordering either list without the other mislabels the structured properties.
            logger.LogInformation("Application starting up. Version: {Version}, Environment: {Environment} [in {MemberName}:{LineNumber}]",
                version, environment, memberName, lineNumber);
        }
    }

    /// <summary>
    /// No timing happens here: the logged duration is whatever the caller measured. No range is
    /// checked, so zero or a negative number is written as given.
    /// </summary>
    public static void ApplicationStarted(
        this ILogger logger,
        long elapsedMilliseconds,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Application started successfully in {ElapsedMilliseconds}ms [in {MemberName}:{LineNumber}]",
                elapsedMilliseconds, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Takes no event data, so the entry carries only the caller's member name and line.
    /// </summary>
    public static void ApplicationShuttingDown(
        this ILogger logger,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Application shutting down gracefully [in {MemberName}:{LineNumber}]", memberName, lineNumber);
        }
    }

    /// <summary>
    /// Logged at Warning rather than Information like the rest of this region, so it still appears
    /// when a Warning minimum level hides the other lifecycle entries.
    /// </summary>
    public static void ConfigurationMissing(
        this ILogger logger,
        string configurationKey,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Application configuration missing: {ConfigurationKey} [in {MemberName}:{LineNumber}]",
                configurationKey, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Logged at Information rather than Warning, so cancellation is recorded as a normal lifecycle
    /// event alongside startup and shutdown.
    /// </summary>
    public static void ApplicationCancelled(
        this ILogger logger,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Application cancelled by CancellationToken [in {MemberName}:{LineNumber}]", memberName, lineNumber);
        }
    }

    #endregion

    #region HTTP Request

    /// <summary>
    /// Shares the {Method} and {Path} property names with HttpRequestCompleted, so a log query can
    /// match the start and end entries of a request on those values. Nothing here correlates them
    /// itself.
    /// </summary>
    public static void HttpRequestStarted(
        this ILogger logger,
        string method,
        string path,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("HTTP {Method} request to {Path} started [in {MemberName}:{LineNumber}]",
                method, path, memberName, lineNumber);
        }
    }

    /// <summary>
    /// The status code is logged at Information whatever its value, so a 500 passed here is not
    /// raised to Warning or Error. HttpRequestWarning and HttpRequestFailed cover those cases at
    /// higher levels.
    /// </summary>
    public static void HttpRequestCompleted(
        this ILogger logger,
        string method,
        string path,
        int statusCode,
        long elapsedMilliseconds,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("HTTP {Method} request to {Path} completed with status {StatusCode} in {ElapsedMilliseconds}ms [in {MemberName}:{LineNumber}]",
                method, path, statusCode, elapsedMilliseconds, memberName, lineNumber);
        }
    }

    /// <summary>
    /// The reason is passed as an argument rather than concatenated into the template, so braces
    /// inside it are written literally instead of being parsed as placeholders.
    /// </summary>
    public static void HttpRequestWarning(
        this ILogger logger,
        string path,
        int statusCode,
        string reason,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("HTTP request to {Path} returned {StatusCode}: {Reason} [in {MemberName}:{LineNumber}]",
                path, statusCode, reason, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Writes an entry only if Error is enabled and IsAlreadyLogged reports false for the
    /// exception, then calls MarkAsLogged. The other exception-taking methods below follow the same
    /// check-then-mark pattern.
    /// </summary>
    public static void HttpRequestFailed(
        this ILogger logger,
        string path,
        int statusCode,
        Exception exception,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        // The && short-circuits. When Error is disabled, IsAlreadyLogged is never called and the
        // exception is not marked, so a later call through a logger with Error enabled can still
        // write it.
        if (logger.IsEnabled(LogLevel.Error) && !exception.IsAlreadyLogged())
        {
            // The exception goes in the exception parameter, not the template, so providers
            // receive it as a separate field with its stack trace rather than as message text.
            logger.LogError(exception, "HTTP request to {Path} failed with status {StatusCode} [in {MemberName}:{LineNumber}]",
                path, statusCode, memberName, lineNumber);
            // Marking happens only after LogError returns; if writing throws, the exception stays
            // unmarked. Because every exception method here shares this pair, a later call such as
            // UnhandledException with the same object writes nothing if IsAlreadyLogged then
            // reports true.
            exception.MarkAsLogged();
        }
    }

    /// <summary>
    /// Only formats the two counts; no ratio or comparison is made. For requestCount 90 and limit
    /// 100 the entry reads "90/100", and it is written the same way even if the count is already
    /// past the limit.
    /// </summary>
    public static void RateLimitApproaching(
        this ILogger logger,
        string clientId,
        int requestCount,
        int limit,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("API rate limit approaching for client {ClientId}: {RequestCount}/{Limit} [in {MemberName}:{LineNumber}]",
                clientId, requestCount, limit, memberName, lineNumber);
        }
    }

    /// <summary>
    /// validationErrors is a single preformatted string, so any joining of several errors has to
    /// happen before the call.
    /// </summary>
    public static void ValidationFailed(
        this ILogger logger,
        string path,
        string validationErrors,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("API request validation failed for {Path}: {ValidationErrors} [in {MemberName}:{LineNumber}]",
                path, validationErrors, memberName, lineNumber);
        }
    }

    #endregion

    #region Database Operations

    /// <summary>
    /// Logged at Debug while the matching completion entry is at Information, so under an
    /// Information minimum level only completions appear.
    /// </summary>
    public static void DatabaseQueryExecuting(
        this ILogger logger,
        string queryName,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("Executing database query: {QueryName} [in {MemberName}:{LineNumber}]", queryName, memberName, lineNumber);
        }
    }

    /// <summary>
    /// rowCount and elapsedMilliseconds are logged as given; a query that returns no rows is still
    /// written, with a count of 0.
    /// </summary>
    public static void DatabaseQueryCompleted(
        this ILogger logger,
        string queryName,
        long elapsedMilliseconds,
        int rowCount,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Database query {QueryName} completed in {ElapsedMilliseconds}ms, returned {RowCount} rows [in {MemberName}:{LineNumber}]",
                queryName, elapsedMilliseconds, rowCount, memberName, lineNumber);
        }
    }

    /// <summary>
    /// No threshold is checked here. Any duration passed is logged as slow, so deciding what counts
    /// as slow is left to the caller.
    /// </summary>
    public static void SlowQueryDetected(
        this ILogger logger,
        string queryName,
        long elapsedMilliseconds,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Slow database query detected: {QueryName} took {ElapsedMilliseconds}ms [in {MemberName}:{LineNumber}]",
                queryName, elapsedMilliseconds, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Follows the check-then-mark pattern keyed on the exception object, not on operationName. If
    /// two operations fail with one exception instance, the second call writes nothing when
    /// IsAlreadyLogged then reports true.
    /// </summary>
    public static void DatabaseOperationFailed(
        this ILogger logger,
        string operationName,
        Exception exception,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Error) && !exception.IsAlreadyLogged())
        {
            logger.LogError(exception, "Database operation {OperationName} failed [in {MemberName}:{LineNumber}]",
                operationName, memberName, lineNumber);
            exception.MarkAsLogged();
        }
    }

    /// <summary>
    /// Counts are written as passed, with no check that attemptNumber is at most maxAttempts. For
    /// attempt 2 of 5 the entry reads "retry attempt 2 of 5".
    /// </summary>
    public static void DatabaseRetryAttempt(
        this ILogger logger,
        int attemptNumber,
        int maxAttempts,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Database connection retry attempt {AttemptNumber} of {MaxAttempts} [in {MemberName}:{LineNumber}]",
                attemptNumber, maxAttempts, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Each call writes one entry, so applying several migrations needs one call per migration.
    /// </summary>
    public static void DatabaseMigrationApplied(
        this ILogger logger,
        string migrationName,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Database migration {MigrationName} applied successfully [in {MemberName}:{LineNumber}]", migrationName, memberName, lineNumber);
        }
    }

    #endregion

    #region Cache Operations

    /// <summary>
    /// Hits and misses log at Debug, so frequent lookups stay out of logs at the usual Information
    /// minimum.
    /// </summary>
    public static void CacheHit(
        this ILogger logger,
        string cacheKey,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("Cache hit for key: {CacheKey} [in {MemberName}:{LineNumber}]", cacheKey, memberName, lineNumber);
        }
    }

    public static void CacheMiss(
        this ILogger logger,
        string cacheKey,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("Cache miss for key: {CacheKey} [in {MemberName}:{LineNumber}]", cacheKey, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Invalidation logs at Information, one level above hits and misses, so it stays visible when
    /// those are filtered out.
    /// </summary>
    public static void CacheInvalidated(
        this ILogger logger,
        string cacheKey,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Cache entry {CacheKey} invalidated [in {MemberName}:{LineNumber}]", cacheKey, memberName, lineNumber);
        }
    }

    #endregion

    #region Authentication/Authorization

    /// <summary>
    /// userId and ipAddress go into the structured properties exactly as given; nothing is masked
    /// here.
    /// </summary>
    public static void UserLoggedIn(
        this ILogger logger,
        string userId,
        string ipAddress,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("User {UserId} logged in successfully from {IpAddress} [in {MemberName}:{LineNumber}]", userId, ipAddress, memberName, lineNumber);
        }
    }

    public static void UserLoggedOut(
        this ILogger logger,
        string userId,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("User {UserId} logged out [in {MemberName}:{LineNumber}]", userId, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Each single failure is a Warning, and no count is kept. Tracking repeats is left to the
    /// caller, which can report them through MultipleLoginFailures.
    /// </summary>
    public static void LoginFailed(
        this ILogger logger,
        string username,
        string ipAddress,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Failed login attempt for user {Username} from {IpAddress} [in {MemberName}:{LineNumber}]",
                username, ipAddress, memberName, lineNumber);
        }
    }

    /// <summary>
    /// attemptCount comes from the caller. The class has no state, so nothing accumulates failures
    /// between calls.
    /// </summary>
    public static void MultipleLoginFailures(
        this ILogger logger,
        string username,
        string ipAddress,
        int attemptCount,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Multiple failed login attempts detected for user {Username} from {IpAddress}. Count: {AttemptCount} [in {MemberName}:{LineNumber}]",
                username, ipAddress, attemptCount, memberName, lineNumber);
        }
    }

    /// <summary>
    /// The order is resource first, then userId, matching the template. Both are strings, so
    /// swapping them at a call site compiles and files the user id under {Resource}.
    /// </summary>
    public static void UnauthorizedAccess(
        this ILogger logger,
        string resource,
        string userId,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Unauthorized access attempt to {Resource} by user {UserId} [in {MemberName}:{LineNumber}]", resource, userId, memberName, lineNumber);
        }
    }

    public static void AuthenticationFailed(
        this ILogger logger,
        string userId,
        string reason,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Authentication failed for user {UserId}: {Reason} [in {MemberName}:{LineNumber}]", userId, reason, memberName, lineNumber);
        }
    }

    public static void UserRoleGranted(
        this ILogger logger,
        string userId,
        string role,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("User {UserId} granted role {Role} [in {MemberName}:{LineNumber}]", userId, role, memberName, lineNumber);
        }
    }

    /// <summary>
    /// activityDescription is an argument, not part of the template, so text in it cannot add
    /// placeholders.
    /// </summary>
    public static void SuspiciousActivityDetected(
        this ILogger logger,
        string userId,
        string activityDescription,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Suspicious activity detected for user {UserId}: {ActivityDescription} [in {MemberName}:{LineNumber}]",
                userId, activityDescription, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Same shape and Warning level as AuthenticationFailed, so the two are told apart by template
    /// text rather than by level.
    /// </summary>
    public static void LicenseValidationFailed(
        this ILogger logger,
        string userId,
        string reason,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("License validation failed for user {UserId}: {Reason} [in {MemberName}:{LineNumber}]", userId, reason, memberName, lineNumber);
        }
    }

    #endregion

    #region Business Operations

    /// <summary>
    /// The create, update and delete methods share the {EntityType}, {EntityId} and {UserId}
    /// property names, so queries can follow one entity through all three kinds of entry.
    /// </summary>
    public static void EntityCreated(
        this ILogger logger,
        string entityType,
        string entityId,
        string userId,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Entity {EntityType} with ID {EntityId} created by user {UserId} [in {MemberName}:{LineNumber}]", entityType, entityId, userId, memberName, lineNumber);
        }
    }

    public static void EntityUpdated(
        this ILogger logger,
        string entityType,
        string entityId,
        string userId,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Entity {EntityType} with ID {EntityId} updated by user {UserId} [in {MemberName}:{LineNumber}]", entityType, entityId, userId, memberName, lineNumber);
        }
    }

    public static void EntityDeleted(
        this ILogger logger,
        string entityType,
        string entityId,
        string userId,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Entity {EntityType} with ID {EntityId} deleted by user {UserId} [in {MemberName}:{LineNumber}]", entityType, entityId, userId, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Unlike create, update and delete, this takes no user argument and logs at Warning.
    /// </summary>
    public static void EntityNotFound(
        this ILogger logger,
        string entityType,
        string entityId,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Entity {EntityType} with ID {EntityId} not found [in {MemberName}:{LineNumber}]", entityType, entityId, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Started takes a userId while BusinessOperationCompleted takes a duration; {OperationName} is
    /// the only property the two share.
    /// </summary>
    public static void BusinessOperationStarted(
        this ILogger logger,
        string operationName,
        string userId,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Business operation {OperationName} started for user {UserId} [in {MemberName}:{LineNumber}]", operationName, userId, memberName, lineNumber);
        }
    }

    public static void BusinessOperationCompleted(
        this ILogger logger,
        string operationName,
        long elapsedMilliseconds,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Business operation {OperationName} completed successfully in {ElapsedMilliseconds}ms [in {MemberName}:{LineNumber}]",
                operationName, elapsedMilliseconds, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Here the exception is optional and comes before the caller-info parameters. A call with only
    /// operationName and reason logs a plain error with no exception attached.
    /// </summary>
    public static void BusinessOperationFailed(
        this ILogger logger,
        string operationName,
        string reason,
        Exception? exception = null,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        // The level test is kept apart from the exception test because a null exception has to
        // bypass IsAlreadyLogged altogether.
        if (logger.IsEnabled(LogLevel.Error))
        {
            // A null exception is always written, since there is nothing to check or mark; a
            // non-null one follows the same check-then-mark rule as the other failure methods.
            if (exception is null || !exception.IsAlreadyLogged())
            {
                // LogError accepts a null exception, in which case the entry carries only the
                // formatted message.
                logger.LogError(exception, "Business operation {OperationName} failed: {Reason} [in {MemberName}:{LineNumber}]",
                    operationName, reason, memberName, lineNumber);
                // The null-conditional call skips marking when no exception was given.
                exception?.MarkAsLogged();
            }
        }
    }

    #endregion

    #region External Services

    /// <summary>
    /// Shares {ServiceName} with ExternalServiceResponded; the endpoint appears only on this
    /// calling entry.
    /// </summary>
    public static void ExternalServiceCalling(
        this ILogger logger,
        string serviceName,
        string endpoint,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Calling external service {ServiceName} at endpoint {Endpoint} [in {MemberName}:{LineNumber}]",
                serviceName, endpoint, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Success and failure statuses are both written at Information; failures that carry an
    /// exception go through ExternalServiceFailed.
    /// </summary>
    public static void ExternalServiceResponded(
        this ILogger logger,
        string serviceName,
        long elapsedMilliseconds,
        int statusCode,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("External service {ServiceName} responded in {ElapsedMilliseconds}ms with status {StatusCode} [in {MemberName}:{LineNumber}]",
                serviceName, elapsedMilliseconds, statusCode, memberName, lineNumber);
        }
    }

    /// <summary>
    /// attemptCount is reported as passed. If the same exception object comes here again, the
    /// second call writes nothing when IsAlreadyLogged then reports true, so a later, higher count
    /// would not appear.
    /// </summary>
    public static void ExternalServiceFailed(
        this ILogger logger,
        string serviceName,
        int attemptCount,
        Exception exception,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Error) && !exception.IsAlreadyLogged())
        {
            logger.LogError(exception, "External service {ServiceName} call failed after {AttemptCount} attempts [in {MemberName}:{LineNumber}]",
                serviceName, attemptCount, memberName, lineNumber);
            exception.MarkAsLogged();
        }
    }

    /// <summary>
    /// Logged as a Warning with no exception attached; the duration is the caller's value, and
    /// nothing is measured here.
    /// </summary>
    public static void ExternalServiceTimeout(
        this ILogger logger,
        string serviceName,
        long timeoutMilliseconds,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("External service {ServiceName} timeout after {TimeoutMilliseconds}ms [in {MemberName}:{LineNumber}]",
                serviceName, timeoutMilliseconds, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Publish and receive entries share {QueueName} and {MessageType}, so one message type can be
    /// traced on both sides of a queue.
    /// </summary>
    public static void MessagePublished(
        this ILogger logger,
        string queueName,
        string messageType,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Message published to queue {QueueName}: {MessageType} [in {MemberName}:{LineNumber}]", queueName, messageType, memberName, lineNumber);
        }
    }

    public static void MessageReceived(
        this ILogger logger,
        string queueName,
        string messageType,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Message received from queue {QueueName}: {MessageType} [in {MemberName}:{LineNumber}]", queueName, messageType, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Unlike MessageReceived, this takes no message type; the attached exception carries the
    /// detail.
    /// </summary>
    public static void MessageProcessingFailed(
        this ILogger logger,
        string queueName,
        Exception exception,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Error) && !exception.IsAlreadyLogged())
        {
            logger.LogError(exception, "Failed to process message from queue {QueueName} [in {MemberName}:{LineNumber}]", queueName, memberName, lineNumber);
            exception.MarkAsLogged();
        }
    }

    /// <summary>
    /// parameters is logged whole at Debug, so its full text reaches any sink that has Debug
    /// enabled.
    /// </summary>
    public static void ThirdPartyToolCalled(
        this ILogger logger,
        string toolName,
        string parameters,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("Calling third-party tool {ToolName} with {Parameters} [in {MemberName}:{LineNumber}]", toolName, parameters, memberName, lineNumber);
        }
    }

    #endregion

    #region Performance Monitoring

    /// <summary>
    /// Both numbers come from the caller and are not checked against each other; 1536 and 75 render
    /// as "1536MB (75%)".
    /// </summary>
    public static void HighMemoryUsage(
        this ILogger logger,
        long memoryUsageMB,
        int percentageUsed,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("High memory usage detected: {MemoryUsageMB}MB ({PercentageUsed}%) [in {MemberName}:{LineNumber}]",
                memoryUsageMB, percentageUsed, memberName, lineNumber);
        }
    }

    /// <summary>
    /// cpuPercentage is an int, so fractional readings must be converted by the caller before the
    /// call.
    /// </summary>
    public static void HighCpuUsage(
        this ILogger logger,
        int cpuPercentage,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("High CPU usage detected: {CpuPercentage}% [in {MemberName}:{LineNumber}]", cpuPercentage, memberName, lineNumber);
        }
    }

    /// <summary>
    /// The comparison is left to the caller, and the method logs whatever pair it gets. 1200 and
    /// 1000 write "1200ms (threshold: 1000ms)", and 800 and 1000 would still write an entry of the
    /// same form.
    /// </summary>
    public static void PerformanceThresholdExceeded(
        this ILogger logger,
        string operationName,
        long elapsedMilliseconds,
        long thresholdMilliseconds,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Operation {OperationName} exceeded performance threshold: {ElapsedMilliseconds}ms (threshold: {ThresholdMilliseconds}ms) [in {MemberName}:{LineNumber}]",
                operationName, elapsedMilliseconds, thresholdMilliseconds, memberName, lineNumber);
        }
    }

    /// <summary>
    /// status is a free string always logged at Information, so an unhealthy status does not raise
    /// the level.
    /// </summary>
    public static void HealthCheckStatus(
        this ILogger logger,
        string healthCheckName,
        string status,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Health check {HealthCheckName} status: {Status} [in {MemberName}:{LineNumber}]", healthCheckName, status, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Takes only the available thread count; whatever threshold triggered the call is not part of
    /// the entry.
    /// </summary>
    public static void ThreadPoolStarvation(
        this ILogger logger,
        int availableThreads,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Thread pool starvation detected: {AvailableThreads} available threads [in {MemberName}:{LineNumber}]", availableThreads, memberName, lineNumber);
        }
    }

    #endregion

    #region Debugging/Diagnostics

    /// <summary>
    /// message fills a bare {Message} placeholder rather than serving as the template, so braces in
    /// it are printed as text instead of being parsed as placeholders.
    /// </summary>
    public static void BootstrapDebugLog(
        this ILogger logger,
        string message,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("{Message} [in {MemberName}:{LineNumber}]", message, memberName, lineNumber);
        }
    }

    /// <summary>
    /// MethodCalled and MethodFinished take only caller info and log at Trace, the lowest level, so
    /// they write nothing unless Trace is enabled.
    /// </summary>
    public static void MethodCalled(
        this ILogger logger,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Trace))
        {
            logger.LogTrace("Method called [in {MemberName}:{LineNumber}]", memberName, lineNumber);
        }
    }

    /// <summary>
    /// Each call site supplies its own line, so this entry's line number differs from the matching
    /// MethodCalled entry in the same method.
    /// </summary>
    public static void MethodFinished(
        this ILogger logger,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Trace))
        {
            logger.LogTrace("Method finished [in {MemberName}:{LineNumber}]", memberName, lineNumber);
        }
    }

    /// <summary>
    /// decision is a free label for the branch taken; memberName and lineNumber identify which
    /// selection statement produced it.
    /// </summary>
    public static void SelectionStatementCase(
        this ILogger logger,
        string decision,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Trace))
        {
            logger.LogTrace("Decision {Decision} taken [in {MemberName}:{LineNumber}]", decision, memberName, lineNumber);
        }
    }

    /// <summary>
    /// state is a string, so callers convert the value before the call; nothing here calls
    /// ToString.
    /// </summary>
    public static void PropertyState(
        this ILogger logger,
        string propertyName,
        string state,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Trace))
        {
            logger.LogTrace("Property {PropertyName} is in {State} [in {MemberName}:{LineNumber}]", propertyName, state, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Unlike the other duration methods, this one takes no operation name, so the entry is
    /// identified only by memberName and lineNumber.
    /// </summary>
    public static void ElapsedTime(
        this ILogger logger,
        long elapsedMilliseconds,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("Elapsed time: {ElapsedMilliseconds} ms [in {MemberName}:{LineNumber}]", elapsedMilliseconds, memberName, lineNumber);
        }
    }

    #endregion

    #region File Operations

    /// <summary>
    /// The size is a long in bytes, so files larger than the int range are written without
    /// overflow.
    /// </summary>
    public static void FileUploaded(
        this ILogger logger,
        string fileName,
        long fileSizeBytes,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("File {FileName} uploaded successfully. Size: {FileSizeBytes} bytes [in {MemberName}:{LineNumber}]", fileName, fileSizeBytes, memberName, lineNumber);
        }
    }

    /// <summary>
    /// Records who downloaded the file but not its size, unlike FileUploaded.
    /// </summary>
    public static void FileDownloaded(
        this ILogger logger,
        string fileName,
        string userId,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("File {FileName} downloaded by user {UserId} [in {MemberName}:{LineNumber}]", fileName, userId, memberName, lineNumber);
        }
    }

    /// <summary>
    /// operation follows the file name in the rendered text, for example "File operation failed for
    /// a.txt: Delete"; the exception goes through the shared check-then-mark rule.
    /// </summary>
    public static void FileOperationFailed(
        this ILogger logger,
        string fileName,
        string operation,
        Exception exception,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Error) && !exception.IsAlreadyLogged())
        {
            logger.LogError(exception, "File operation failed for {FileName}: {Operation} [in {MemberName}:{LineNumber}]", fileName, operation, memberName, lineNumber);
            exception.MarkAsLogged();
        }
    }

    /// <summary>
    /// Writes both sizes without comparing them; for 6000000 and 5000000 the entry states each
    /// value in bytes.
    /// </summary>
    public static void FileSizeLimitExceeded(
        this ILogger logger,
        string fileName,
        long fileSizeBytes,
        long limitBytes,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("File size limit exceeded for {FileName}: {FileSizeBytes} bytes (limit: {LimitBytes} bytes) [in {MemberName}:{LineNumber}]",
                fileName, fileSizeBytes, limitBytes, memberName, lineNumber);
        }
    }

    /// <summary>
    /// fileExtension is passed separately from fileName, so the caller extracts it; this method
    /// does not parse the name.
    /// </summary>
    public static void UnsupportedFileType(
        this ILogger logger,
        string fileName,
        string fileExtension,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Unsupported file type for {FileName}: {FileExtension} [in {MemberName}:{LineNumber}]", fileName, fileExtension, memberName, lineNumber);
        }
    }

    #endregion

    #region Error Handling

    /// <summary>
    /// Because the check-then-mark pair is shared, an exception already written by a more specific
    /// method such as DatabaseOperationFailed is skipped here if IsAlreadyLogged reports true. A
    /// catch-all handler therefore does not repeat the entry.
    /// </summary>
    public static void UnhandledException(
        this ILogger logger,
        Exception exception,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Error) && !exception.IsAlreadyLogged())
        {
            logger.LogError(exception, "Unhandled exception [in {MemberName}:{LineNumber}]", memberName, lineNumber);
            exception.MarkAsLogged();
        }
    }

    /// <summary>
    /// The only method in this class that writes at Critical.
    /// </summary>
    public static void CriticalError(
        this ILogger logger,
        string errorMessage,
        Exception exception,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        // The level test is Critical, so this entry still appears under minimum levels that filter
        // out Error.
        if (logger.IsEnabled(LogLevel.Critical) && !exception.IsAlreadyLogged())
        {
            logger.LogCritical(exception, "Critical error occurred: {ErrorMessage} [in {MemberName}:{LineNumber}]", errorMessage, memberName, lineNumber);
            exception.MarkAsLogged();
        }
    }

    /// <summary>
    /// Marks the exception after writing only a Warning. A later Error-level method given the same
    /// object, such as UnhandledException, may then write nothing if IsAlreadyLogged reports true.
    /// </summary>
    public static void RecoverableError(
        this ILogger logger,
        Exception exception,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning) && !exception.IsAlreadyLogged())
        {
            logger.LogWarning(exception, "Recoverable error in [in {MemberName}:{LineNumber}]", memberName, lineNumber);
            exception.MarkAsLogged();
        }
    }

    /// <summary>
    /// Logged at Error with no exception and no check-then-mark step, so every call writes a new
    /// entry.
    /// </summary>
    public static void DataValidationError(
        this ILogger logger,
        string entityType,
        string validationMessage,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Error))
        {
            logger.LogError("Data validation error for {EntityType}: {ValidationMessage} [in {MemberName}:{LineNumber}]",
                entityType, validationMessage, memberName, lineNumber);
        }
    }

    #endregion

    #region Retry Logic

    /// <summary>
    /// Parameters are ordered attemptNumber then operationName, the reverse of RetryExhausted and
    /// RetrySuccess's neighbours that put the operation first; both are positional, so mixing them
    /// up at a call site still compiles.
    /// </summary>
    public static void RetryAttempt(
        this ILogger logger,
        int attemptNumber,
        string operationName,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Retry attempt {AttemptNumber} for operation {OperationName} [in {MemberName}:{LineNumber}]",
                attemptNumber, operationName, memberName, lineNumber);
        }
    }

    /// <summary>
    /// maxAttempts is printed as the number of attempts used up; the method does not check it
    /// against any attempt count.
    /// </summary>
    public static void RetryExhausted(
        this ILogger logger,
        string operationName,
        int maxAttempts,
        Exception exception,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Error) && !exception.IsAlreadyLogged())
        {
            logger.LogError(exception, "Operation {OperationName} exhausted all {MaxAttempts} retry attempts [in {MemberName}:{LineNumber}]",
                operationName, maxAttempts, memberName, lineNumber);
            exception.MarkAsLogged();
        }
    }

    /// <summary>
    /// Written at Information, while each earlier attempt logged through RetryAttempt is a Warning.
    /// </summary>
    public static void RetrySuccess(
        this ILogger logger,
        int attemptNumber,
        string operationName,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Retry attempt {AttemptNumber} for operation {OperationName} was successful [in {MemberName}:{LineNumber}]", attemptNumber, operationName, memberName, lineNumber);
        }
    }

    #endregion

    #region Background Jobs

    /// <summary>
    /// Started, Completed, Failed and Timeout all share {JobName}, so one job's entries can be
    /// grouped by that property.
    /// </summary>
    public static void BackgroundJobStarted(
        this ILogger logger,
        string jobName,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Background job {JobName} started [in {MemberName}:{LineNumber}]", jobName, memberName, lineNumber);
        }
    }

    public static void BackgroundJobCompleted(
        this ILogger logger,
        string jobName,
        long elapsedMilliseconds,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Background job {JobName} completed successfully in {ElapsedMilliseconds}ms [in {MemberName}:{LineNumber}]",
                jobName, elapsedMilliseconds, memberName, lineNumber);
        }
    }

    public static void BackgroundJobFailed(
        this ILogger logger,
        string jobName,
        Exception exception,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Error) && !exception.IsAlreadyLogged())
        {
            logger.LogError(exception, "Background job {JobName} failed [in {MemberName}:{LineNumber}]", jobName, memberName, lineNumber);
            exception.MarkAsLogged();
        }
    }

    /// <summary>
    /// timeoutMilliseconds is taken from the caller; nothing is timed here.
    /// </summary>
    public static void BackgroundJobTimeout(
        this ILogger logger,
        string jobName,
        long timeoutMilliseconds,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Warning))
        {
            logger.LogWarning("Background job {JobName} timeout after {TimeoutMilliseconds}ms [in {MemberName}:{LineNumber}]",
                jobName, timeoutMilliseconds, memberName, lineNumber);
        }
    }

    /// <summary>
    /// triggerTime is passed as a DateTime, so its rendering and time zone are left to the logging
    /// provider; no conversion to UTC happens here.
    /// </summary>
    public static void ScheduledTaskTriggered(
        this ILogger logger,
        string taskName,
        DateTime triggerTime,
        [CallerMemberName] string memberName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        if (logger.IsEnabled(LogLevel.Information))
        {
            logger.LogInformation("Scheduled task {TaskName} triggered at {TriggerTime} [in {MemberName}:{LineNumber}]", taskName, triggerTime, memberName, lineNumber);
        }
    }

    #endregion
}
