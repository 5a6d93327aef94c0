/*
 * Stand-in for coralib3.dll, the maker's native library that runs the data-logger network server
 * inside the calling process (CoralibLoader in ZENLELIX.Tools). That library is not available
 * here. This one keeps the directories, the IP setting and the added device relations in memory
 * (security is not enforced), and stands in for the server it would run by handing every message
 * to the network-server stand-in (stubs/LoggerNetStandIn): the environment variable
 * CORALIB3_SERVER gives its host:port. Starting the server fails when that is unset or nothing answers there.
 * Each connection is a TCP connection to that server; its messages come back through the
 * callback given to cora_start_connection, on a thread of this library, as event 1.
 * Messages cross this API without a length in front (session number, type, body); on TCP each
 * has its length in front, most significant byte first (see ZenlelixStream).
 * Build: gcc -shared -fPIC -O2 -pthread -o stubs/coralib3/libcoralib3.so stubs/coralib3/coralib3.c
 */
#include <errno.h>
#include <netdb.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define TEXT_SIZE 1024
#define MAX_CONNECTIONS 16
#define MESSAGE_EVENT 1

/* AddRelationResponse */
#define RELATION_ADDED 1
#define ALREADY_STARTED 2

typedef uint32_t (*message_callback)(uint32_t connection_id, uint32_t event_id, uint32_t body_length, void *body);
typedef void (*stop_hook)(void);

struct relation { uint32_t parent, child; };

struct connection
{
    int socket;
    uint32_t id;
    message_callback callback;
    pthread_t reader;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char working_directory[TEXT_SIZE], app_directory[TEXT_SIZE], log_file_directory[TEXT_SIZE];
static char start_error[TEXT_SIZE];
static int enforce_security, support_ip, started;
static uint32_t last_connection_id;
static stop_hook on_stop;
static struct relation *relations;
static size_t relation_count;
static struct connection connections[MAX_CONNECTIONS];
static int connection_count;

static void set_text(char *text, const char *value)
{
    snprintf(text, TEXT_SIZE, "%s", value ? value : "");
}

/* The text copied into the caller's buffer, which is returned. */
static char *get_text(const char *text, char *buffer, uint32_t max_len)
{
    if (max_len > 0)
        snprintf(buffer, max_len, "%s", text);
    return buffer;
}

int cora_set_working_directory(const char *dir) { set_text(working_directory, dir); return 1; }
char *cora_get_working_directory(char *buffer, uint32_t max_len) { return get_text(working_directory, buffer, max_len); }
int cora_set_app_directory(const char *dir) { set_text(app_directory, dir); return 1; }
char *cora_get_app_directory(char *buffer, uint32_t max_len) { return get_text(app_directory, buffer, max_len); }
char *cora_get_log_file_directory(char *buffer, uint32_t max_len) { return get_text(log_file_directory, buffer, max_len); }
char *cora_get_start_server_error(char *buffer, uint32_t max_len) { return get_text(start_error, buffer, max_len); }

const char *cora_get_version(void) { return "3.0 (stand-in)"; }
const char *cora_get_build_date(void) { return __DATE__; }

int cora_get_should_enforce_security(void) { return enforce_security; }
void cora_set_should_support_ip(int value) { support_ip = value != 0; }
int cora_server_is_started(void) { return started; }
int cora_register_stop_hook(stop_hook hook) { on_stop = hook; return 1; }

/* Relations are added before the server starts; an added one is not added twice. */
int cora_add_relation(uint32_t parent_type, uint32_t child_type)
{
    int result = RELATION_ADDED;
    pthread_mutex_lock(&lock);
    if (started)
        result = ALREADY_STARTED;
    else
    {
        size_t i;
        for (i = 0; i < relation_count; i++)
            if (relations[i].parent == parent_type && relations[i].child == child_type)
                break;
        if (i == relation_count)
        {
            relations = realloc(relations, (relation_count + 1) * sizeof *relations);
            relations[relation_count].parent = parent_type;
            relations[relation_count++].child = child_type;
        }
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* A socket connected to the network server of CORALIB3_SERVER, or -1 with start_error set. */
static int connect_to_server(void)
{
    const char *address = getenv("CORALIB3_SERVER");
    const char *colon = address ? strrchr(address, ':') : NULL;
    char host[TEXT_SIZE];
    struct addrinfo hints, *found, *each;
    int s = -1, rc;

    if (colon == NULL || colon == address)
    {
        set_text(start_error, "CORALIB3_SERVER does not give the network server as host:port");
        return -1;
    }
    snprintf(host, sizeof host, "%.*s", (int)(colon - address), address);
    memset(&hints, 0, sizeof hints);
    hints.ai_socktype = SOCK_STREAM;
    rc = getaddrinfo(host, colon + 1, &hints, &found);
    if (rc != 0)
    {
        snprintf(start_error, TEXT_SIZE, "network server %s: %s", address, gai_strerror(rc));
        return -1;
    }
    for (each = found; each != NULL && s < 0; each = each->ai_next)
    {
        s = socket(each->ai_family, each->ai_socktype, each->ai_protocol);
        if (s < 0)
            rc = errno;
        else if (connect(s, each->ai_addr, each->ai_addrlen) != 0)
        {
            rc = errno;
            close(s);
            s = -1;
        }
    }
    freeaddrinfo(found);
    if (s < 0)
        snprintf(start_error, TEXT_SIZE, "could not reach the network server at %s: %s", address, strerror(rc));
    return s;
}

/* Starts when the network server answers; 0 on failure (cora_get_start_server_error says why). */
int cora_start_server(void)
{
    pthread_mutex_lock(&lock);
    if (!started)
    {
        int s = connect_to_server();
        if (s >= 0)
        {
            close(s);
            started = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return started;
}

static int read_exactly(int s, unsigned char *buffer, uint32_t count)
{
    while (count > 0)
    {
        ssize_t n = recv(s, buffer, count, 0);
        if (n <= 0)
            return 0;
        buffer += n;
        count -= (uint32_t)n;
    }
    return 1;
}

static int write_all(int s, const unsigned char *buffer, uint32_t count)
{
    while (count > 0)
    {
        ssize_t n = send(s, buffer, count, MSG_NOSIGNAL);
        if (n <= 0)
            return 0;
        buffer += n;
        count -= (uint32_t)n;
    }
    return 1;
}

/* Hands each message of the connection to its callback until the connection ends. */
static void *read_messages(void *arg)
{
    struct connection *c = arg;
    unsigned char prefix[4];
    while (read_exactly(c->socket, prefix, 4))
    {
        uint32_t length = (uint32_t)prefix[0] << 24 | (uint32_t)prefix[1] << 16 | (uint32_t)prefix[2] << 8 | prefix[3];
        unsigned char *body = malloc(length + 1);
        if (body == NULL || !read_exactly(c->socket, body, length))
        {
            free(body);
            break;
        }
        c->callback(c->id, MESSAGE_EVENT, length, body);
        free(body);
    }
    return NULL;
}

/* A new connection to the running server; its id, or 0 when none could be opened. */
uint32_t cora_start_connection(message_callback callback)
{
    uint32_t id = 0;
    pthread_mutex_lock(&lock);
    if (started && connection_count < MAX_CONNECTIONS)
    {
        int s = connect_to_server();
        if (s >= 0)
        {
            struct connection *c = &connections[connection_count];
            c->socket = s;
            c->id = ++last_connection_id;
            c->callback = callback;
            if (pthread_create(&c->reader, NULL, read_messages, c) == 0)
            {
                connection_count++;
                id = c->id;
            }
            else
                close(s);
        }
    }
    pthread_mutex_unlock(&lock);
    return id;
}

/* Sends a message (event 1) of the connection to the server; 0 when it could not be sent. */
int cora_messaging_call_forward(uint32_t connection_id, uint32_t event_id, uint32_t body_length, void *body)
{
    int sent = 0, i;
    unsigned char prefix[4] = { body_length >> 24, body_length >> 16, body_length >> 8, body_length };
    pthread_mutex_lock(&lock);
    for (i = 0; i < connection_count; i++)
        if (connections[i].id == connection_id && event_id == MESSAGE_EVENT)
            sent = write_all(connections[i].socket, prefix, 4) && write_all(connections[i].socket, body, body_length);
    pthread_mutex_unlock(&lock);
    return sent;
}

/* Ends every connection and the server, then calls the stop hook. */
void cora_stop_server(void)
{
    stop_hook hook;
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < connection_count; i++)
        shutdown(connections[i].socket, SHUT_RDWR);
    for (i = 0; i < connection_count; i++)
    {
        pthread_join(connections[i].reader, NULL);
        close(connections[i].socket);
    }
    connection_count = 0;
    started = 0;
    hook = on_stop;
    pthread_mutex_unlock(&lock);
    if (hook != NULL)
        hook();
}
