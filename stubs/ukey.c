/*
 * Stand-in for the USB security key and its driver ukey.dll, which Ukey (src/PublicInterface/Ukey/Ukey.cs)
 * calls, built as libukey.so on OpenSSL's libcrypto. It simulates one key, plugged in while the file named by
 * the environment variable UKEY_FILE (default /tmp/ukey.dat) exists; the file keeps the key's state: its PIN and
 * the retries left, its RSA-1024 key pair, its system area and its user area. An empty file is a new key with the
 * factory PIN 12345678. Only the entry points that Ukey's members call; each returns 0 on success or Ukey's
 * error code.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <openssl/objects.h>
#include <openssl/rand.h>
#include <openssl/rsa.h>
#include <openssl/sha.h>
#include <openssl/x509.h>

#define KEY_HANDLE 1
#define FACTORY_PIN "12345678"
#define MIN_PIN 4
#define MAX_PIN 16
#define MAX_RETRIES 5
#define AREA_SIZE 1024

enum {
    OK = 0, NOT_FOUND = 1, PIN_ERROR = 3, PIN_TOO_SHORT = 4, PIN_TOO_LONG = 5, LOCKED = 6,
    NOTIFY_REGISTERED = 7, NOT_OPEN = 8, INVALID_HANDLE = 9, VERIFY_FAILED = 12, OVERFLOW = 14, INNER = 65535
};

struct state {
    char pin[MAX_PIN + 1];
    int32_t retries;
    uint8_t system_area[AREA_SIZE];
    uint8_t user_area[AREA_SIZE];
    int32_t private_key_length;
    uint8_t private_key[AREA_SIZE];
};

typedef void (*device_changed)(int32_t insert, int32_t key);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int opened;
static struct state key;
static pthread_t watcher;
static volatile int watching;
static device_changed notify;

static const char *key_file(void)
{
    const char *path = getenv("UKEY_FILE");
    return path && *path ? path : "/tmp/ukey.dat";
}

/* reads the state into key: NOT_FOUND when the key is not plugged in */
static uint32_t load(void)
{
    FILE *file = fopen(key_file(), "rb");
    if (file == NULL) {
        opened = 0;
        return NOT_FOUND;
    }
    if (fread(&key, sizeof(key), 1, file) != 1) {
        memset(&key, 0, sizeof(key));
        strcpy(key.pin, FACTORY_PIN);
        key.retries = MAX_RETRIES;
    }
    fclose(file);
    return OK;
}

static uint32_t save(void)
{
    FILE *file = fopen(key_file(), "wb");
    if (file == NULL)
        return NOT_FOUND;
    fwrite(&key, sizeof(key), 1, file);
    fclose(file);
    return OK;
}

/* checks the handle, that the key is plugged in and, when needed, open; then loads its state */
static uint32_t enter(int handle, int need_open)
{
    uint32_t result;
    pthread_mutex_lock(&lock);
    if (handle != KEY_HANDLE)
        result = INVALID_HANDLE;
    else if ((result = load()) == OK && need_open && !opened)
        result = NOT_OPEN;
    if (result != OK)
        pthread_mutex_unlock(&lock);
    return result;
}

static uint32_t leave(uint32_t result)
{
    pthread_mutex_unlock(&lock);
    return result;
}

/* PIN check that counts down the retries: OK, PIN_ERROR or LOCKED */
static uint32_t check_pin(const char *pin, int32_t *remain)
{
    uint32_t result;
    if (key.retries <= 0)
        result = LOCKED;
    else if (strcmp(pin, key.pin) == 0) {
        key.retries = MAX_RETRIES;
        result = OK;
    } else
        result = --key.retries > 0 ? PIN_ERROR : LOCKED;
    *remain = key.retries;
    save();
    return result;
}

static uint32_t set_pin(const char *pin, int32_t *remain)
{
    if (strlen(pin) < MIN_PIN)
        return PIN_TOO_SHORT;
    if (strlen(pin) > MAX_PIN)
        return PIN_TOO_LONG;
    strcpy(key.pin, pin);
    key.retries = MAX_RETRIES;
    *remain = key.retries;
    return save();
}

static RSA *private_key(void)
{
    const uint8_t *der = key.private_key;
    return key.private_key_length > 0 ? d2i_RSAPrivateKey(NULL, &der, key.private_key_length) : NULL;
}

static void *raise_event(void *present)
{
    notify(present != NULL, KEY_HANDLE);
    return NULL;
}

/* each event is raised on a thread of its own, which the runtime attaches for the callback and lets go at its end */
static void *watch(void *unused)
{
    pthread_t raising;
    int present = access(key_file(), F_OK) == 0;
    while (watching) {
        int now = access(key_file(), F_OK) == 0;
        if (now != present) {
            present = now;
            pthread_create(&raising, NULL, raise_event, present ? &raising : NULL);
            pthread_join(raising, NULL);
        }
        usleep(50000);
    }
    return unused;
}

uint32_t Ukey_RegisterDeviceNotify(device_changed callback, int32_t *handle)
{
    if (watching)
        return NOTIFY_REGISTERED;
    notify = callback;
    watching = 1;
    pthread_create(&watcher, NULL, watch, NULL);
    pthread_detach(watcher);
    *handle = KEY_HANDLE;
    return OK;
}

uint32_t Ukey_UnregisterDeviceNotify(int32_t handle)
{
    if (handle != KEY_HANDLE || !watching)
        return INVALID_HANDLE;
    watching = 0;
    return OK;
}

uint32_t Ukey_FindFirst(int32_t *handle)
{
    uint32_t result = enter(KEY_HANDLE, 0);
    if (result != OK)
        return result;
    *handle = KEY_HANDLE;
    return leave(OK);
}

uint32_t Ukey_FindAll(int32_t *handles, uint32_t *count)
{
    uint32_t result = Ukey_FindFirst(handles);
    *count = result == OK ? 1 : 0;
    return result;
}

uint32_t Ukey_Open(int32_t handle, const char *pin, int32_t *remain)
{
    uint32_t result = enter(handle, 0);
    if (result != OK)
        return result;
    result = check_pin(pin, remain);
    opened = result == OK;
    return leave(result);
}

void Ukey_Close(int32_t handle)
{
    if (handle == KEY_HANDLE)
        opened = 0;
}

uint32_t Ukey_ChangePin(int32_t handle, const char *old_pin, const char *new_pin, int32_t *remain)
{
    uint32_t result = enter(handle, 1);
    if (result != OK)
        return result;
    result = check_pin(old_pin, remain);
    return leave(result == OK ? set_pin(new_pin, remain) : result);
}

uint32_t Ukey_ReloadPin(int32_t handle, const char *pin, int32_t *remain)
{
    uint32_t result = enter(handle, 1);
    return result != OK ? result : leave(set_pin(pin, remain));
}

uint32_t Ukey_GenRand(int32_t handle, uint8_t *random)
{
    uint32_t result = enter(handle, 1);
    return result != OK ? result : leave(RAND_bytes(random, 8) == 1 ? OK : INNER);
}

/* a new RSA-1024 pair, kept in the key; the modulus goes out least significant byte first */
uint32_t Ukey_GenPairKey(int32_t handle, uint8_t *public_key)
{
    uint32_t result = enter(handle, 1);
    RSA *rsa = RSA_new();
    BIGNUM *e = BN_new();
    uint8_t *der = key.private_key;
    int i;

    if (result != OK) {
        RSA_free(rsa);
        BN_free(e);
        return result;
    }
    BN_set_word(e, RSA_F4);
    if (RSA_generate_key_ex(rsa, 1024, e, NULL) != 1 || i2d_RSAPrivateKey(rsa, NULL) > AREA_SIZE)
        result = INNER;
    else {
        key.private_key_length = i2d_RSAPrivateKey(rsa, &der);
        BN_bn2binpad(RSA_get0_n(rsa), public_key, 128);
        for (i = 0; i < 64; i++) {
            uint8_t byte = public_key[i];
            public_key[i] = public_key[127 - i];
            public_key[127 - i] = byte;
        }
        result = save();
    }
    RSA_free(rsa);
    BN_free(e);
    return leave(result);
}

/* PKCS#1 v1.5 over SHA-1 with the key's private half */
uint32_t Ukey_Signature(int32_t handle, const uint8_t *data, uint32_t length, uint8_t *signature)
{
    uint8_t digest[SHA_DIGEST_LENGTH];
    unsigned int size = 0;
    uint32_t result = enter(handle, 1);
    RSA *rsa;

    if (result != OK)
        return result;
    rsa = private_key();
    SHA1(data, length, digest);
    result = rsa && RSA_sign(NID_sha1, digest, sizeof(digest), signature, &size, rsa) == 1 ? OK : INNER;
    RSA_free(rsa);
    return leave(result);
}

uint32_t Ukey_Verify(int32_t handle, const uint8_t *data, uint32_t length, const uint8_t *signature)
{
    uint8_t digest[SHA_DIGEST_LENGTH];
    uint32_t result = enter(handle, 1);
    RSA *rsa;

    if (result != OK)
        return result;
    rsa = private_key();
    SHA1(data, length, digest);
    if (rsa == NULL)
        result = INNER;
    else
        result = RSA_verify(NID_sha1, digest, sizeof(digest), signature, 128, rsa) == 1 ? OK : VERIFY_FAILED;
    RSA_free(rsa);
    return leave(result);
}

static uint32_t write_area(int32_t handle, uint8_t *area, uint32_t offset, const uint8_t *data, uint32_t length)
{
    uint32_t result = enter(handle, 1);
    if (result != OK)
        return result;
    if (offset > AREA_SIZE || length > AREA_SIZE - offset)
        return leave(OVERFLOW);
    memcpy(area + offset, data, length);
    return leave(save());
}

static uint32_t read_area(int32_t handle, const uint8_t *area, uint32_t offset, uint8_t *data, uint32_t *length)
{
    uint32_t result = enter(handle, 1);
    if (result != OK)
        return result;
    if (offset > AREA_SIZE || *length > AREA_SIZE - offset)
        return leave(OVERFLOW);
    memcpy(data, area + offset, *length);
    return leave(OK);
}

uint32_t Ukey_WriteSystemInfo(int32_t handle, uint32_t offset, const uint8_t *data, uint32_t length)
{
    return write_area(handle, key.system_area, offset, data, length);
}

uint32_t Ukey_ReadSystemInfo(int32_t handle, uint32_t offset, uint8_t *data, uint32_t *length)
{
    return read_area(handle, key.system_area, offset, data, length);
}

uint32_t Ukey_WriteUserInfo(int32_t handle, uint32_t offset, const uint8_t *data, uint32_t length)
{
    return write_area(handle, key.user_area, offset, data, length);
}

uint32_t Ukey_ReadUserInfo(int32_t handle, uint32_t offset, uint8_t *data, uint32_t *length)
{
    return read_area(handle, key.user_area, offset, data, length);
}
