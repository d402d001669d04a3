/* Stand-in for Lenovo's native PC game SDK: login answers through the init callback, pay answers unpaid unless a test sets it paid. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int (*LGCallback)(const char *json);

static LGCallback initCallback;
static LGCallback payCallback;
static int payCompleted;

/* Copies the value of "key" (a string, or a bare number) into out; returns 0 when missing or null. */
static int field(const char *json, const char *key, char *out, size_t size)
{
    char pattern[64];
    const char *p;
    size_t n = 0;
    snprintf(pattern, sizeof(pattern), "\"%s\"", key);
    if (json == NULL || (p = strstr(json, pattern)) == NULL) return 0;
    p += strlen(pattern);
    while (*p == ' ' || *p == ':') p++;
    if (*p == '"') {
        for (p++; *p && *p != '"' && n + 1 < size; p++) {
            if (*p == '\\' && p[1]) p++;
            out[n++] = *p;
        }
    } else {
        for (; *p && strchr(",} \r\n", *p) == NULL && n + 1 < size; p++) out[n++] = *p;
    }
    out[n] = '\0';
    return n > 0 && strcmp(out, "null") != 0;
}

static uint64_t fnv1a(const char *text)
{
    uint64_t hash = 1469598103934665603ULL;
    for (; *text; text++) hash = (hash ^ (unsigned char)*text) * 1099511628211ULL;
    return hash;
}

int LGSDKInit(LGCallback callback)
{
    initCallback = callback;
    return 0;
}

int LGSDKSetPayCallback(LGCallback callback)
{
    payCallback = callback;
    return 0;
}

/* Checks appid/cpid/bizid/key, then answers through the init callback with tgt and st derived from them. */
int LGSDKLogin(const char *json)
{
    char appid[256], cpid[256], bizid[256], key[256], seed[1100], tgt[64], st[64], result[512];
    if (initCallback == NULL) return 10;
    if (!field(json, "appid", appid, sizeof(appid)) || !field(json, "cpid", cpid, sizeof(cpid)) ||
        !field(json, "bizid", bizid, sizeof(bizid)) || !field(json, "key", key, sizeof(key))) return 30;
    snprintf(seed, sizeof(seed), "%s|%s|%s|%s", appid, cpid, bizid, key);
    snprintf(tgt, sizeof(tgt), "TGT-%016llx", (unsigned long long)fnv1a(seed));
    snprintf(seed, sizeof(seed), "%s|%s", tgt, appid);
    snprintf(st, sizeof(st), "ST-%016llx", (unsigned long long)fnv1a(seed));
    snprintf(result, sizeof(result),
             "{\"age\":\"18\",\"data\":{\"result\":\"true\",\"tgt\":\"%s\",\"token\":\"%s\"},\"reason\":\"\",\"retcode\":\"0\"}",
             tgt, st);
    initCallback(result);
    return 0;
}

/* The pay window answers after LGSDKPay has returned, as the real one does once the player closes it. */
static void *answerPay(void *arg)
{
    LGCallback callback = (LGCallback)arg;
    usleep(100 * 1000);
    callback(payCompleted ? "{\"PayCompleted\":true}" : "{\"PayCompleted\":false}");
    return NULL;
}

int LGSDKPay(const char *json)
{
    char value[1024];
    pthread_t thread;
    if (!field(json, "notifyUrl", value, sizeof(value)) || !field(json, "outTradeNo", value, sizeof(value)) ||
        !field(json, "subject", value, sizeof(value)) || !field(json, "totalFee", value, sizeof(value)) ||
        atoi(value) <= 0) return 30;
    if (payCallback != NULL && pthread_create(&thread, NULL, answerPay, (void *)payCallback) == 0) {
        pthread_detach(thread);
    }
    return 0;
}

/* For tests only: makes the pay window answer paid (1) or unpaid (0). */
void LGSDKTestSetPayCompleted(int completed)
{
    payCompleted = completed;
}
