/*
 * Replacement of algdll.dll, the native crypto library that EncAlg
 * (src/PublicInterface/SecurityAlgorithm.cs) calls, built as libalgdll.so on
 * OpenSSL's libcrypto. Only the entry points that EncAlg's public methods call.
 *
 * DES and 3DES: ECB, the plain text padded to a multiple of 8 bytes with
 * PKCS#5 padding (1 to 8 bytes, each holding the padding's length).
 * RSA: the public key is the 1024-bit modulus, most significant byte first,
 * with the exponent 65537; signatures are PKCS#1 v1.5 over SHA-1.
 * Every function returns 0 on success.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/des.h>
#include <openssl/md5.h>
#include <openssl/objects.h>
#include <openssl/rsa.h>
#include <openssl/sha.h>

typedef void (*block_cipher)(const uint8_t *in, uint8_t *out, const uint8_t *key, int enc);

static void des_block(const uint8_t *in, uint8_t *out, const uint8_t *key, int enc)
{
    DES_key_schedule ks;
    DES_set_key_unchecked((const_DES_cblock *)key, &ks);
    DES_ecb_encrypt((const_DES_cblock *)in, (DES_cblock *)out, &ks, enc);
}

/* two-key 3DES: K1, K2, K1 */
static void des3_block(const uint8_t *in, uint8_t *out, const uint8_t *key, int enc)
{
    DES_key_schedule k1, k2;
    DES_set_key_unchecked((const_DES_cblock *)key, &k1);
    DES_set_key_unchecked((const_DES_cblock *)(key + 8), &k2);
    DES_ecb3_encrypt((const_DES_cblock *)in, (DES_cblock *)out, &k1, &k2, &k1, enc);
}

/* with a null cipher, only sets *cipher_len to the padded length */
static uint32_t encrypt(block_cipher cipher_block, const uint8_t *plain, uint32_t plain_len,
                        const uint8_t *key, uint8_t *cipher, uint32_t *cipher_len)
{
    uint32_t padded = (plain_len / 8 + 1) * 8;
    uint8_t block[8];
    uint32_t pos;

    if (cipher == NULL) {
        *cipher_len = padded;
        return 0;
    }
    if (*cipher_len < padded)
        return 1;
    for (pos = 0; pos < padded; pos += 8) {
        uint32_t n = plain_len > pos ? plain_len - pos : 0;
        if (n > 8)
            n = 8;
        memset(block, (int)(padded - plain_len), 8);
        memcpy(block, plain + pos, n);
        cipher_block(block, cipher + pos, key, DES_ENCRYPT);
    }
    *cipher_len = padded;
    return 0;
}

/* with a null plain, only sets *plain_len to the plain text's length */
static uint32_t decrypt(block_cipher cipher_block, const uint8_t *cipher, uint32_t cipher_len,
                        const uint8_t *key, uint8_t *plain, uint32_t *plain_len)
{
    uint8_t *buffer;
    uint32_t pos, pad, length;
    int valid;

    if (cipher_len == 0 || cipher_len % 8 != 0)
        return 2;
    buffer = malloc(cipher_len);
    if (buffer == NULL)
        return 3;
    for (pos = 0; pos < cipher_len; pos += 8)
        cipher_block(cipher + pos, buffer + pos, key, DES_DECRYPT);
    pad = buffer[cipher_len - 1];
    valid = pad >= 1 && pad <= 8;
    for (pos = 1; valid && pos <= pad; pos++)
        valid = buffer[cipher_len - pos] == pad;
    if (!valid) {
        free(buffer);
        return 4;
    }
    length = cipher_len - pad;
    if (plain != NULL) {
        if (*plain_len < length) {
            free(buffer);
            return 1;
        }
        memcpy(plain, buffer, length);
    }
    *plain_len = length;
    free(buffer);
    return 0;
}

uint32_t Alg_ComputeMd5(const uint8_t *data, uint32_t length, uint8_t *md5)
{
    MD5(data, length, md5);
    return 0;
}

uint32_t Alg_DesEncrypt(const uint8_t *plain, uint32_t plain_len, const uint8_t *key,
                        uint8_t *cipher, uint32_t *cipher_len)
{
    return encrypt(des_block, plain, plain_len, key, cipher, cipher_len);
}

uint32_t Alg_DesDecrypt(const uint8_t *cipher, uint32_t cipher_len, const uint8_t *key,
                        uint8_t *plain, uint32_t *plain_len)
{
    return decrypt(des_block, cipher, cipher_len, key, plain, plain_len);
}

uint32_t Alg_3DesEncrypt(const uint8_t *plain, uint32_t plain_len, const uint8_t *key,
                         uint8_t *cipher, uint32_t *cipher_len)
{
    return encrypt(des3_block, plain, plain_len, key, cipher, cipher_len);
}

uint32_t Alg_3DesDecrypt(const uint8_t *cipher, uint32_t cipher_len, const uint8_t *key,
                         uint8_t *plain, uint32_t *plain_len)
{
    return decrypt(des3_block, cipher, cipher_len, key, plain, plain_len);
}

uint32_t Alg_RsaVerify(const uint8_t *data, uint32_t length, uint32_t bits,
                       const uint8_t *public_key, const uint8_t *signature)
{
    uint8_t digest[SHA_DIGEST_LENGTH];
    uint32_t size = bits / 8;
    RSA *rsa = RSA_new();
    BIGNUM *n = BN_bin2bn(public_key, (int)size, NULL);
    BIGNUM *e = BN_new();
    int ok;

    BN_set_word(e, RSA_F4);
    RSA_set0_key(rsa, n, e, NULL);
    SHA1(data, length, digest);
    ok = RSA_verify(NID_sha1, digest, sizeof(digest), signature, size, rsa);
    RSA_free(rsa);
    return ok == 1 ? 0 : 1;
}
