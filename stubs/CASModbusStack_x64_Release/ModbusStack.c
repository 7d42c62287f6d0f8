/* Stand-in for the native CAS Modbus stack (CASModbusStack_x64_Release.dll), which builds and
 * decodes Modbus frames for Lorralor.Assemble.ZENVOTRO3V32.ModbusStackNative. Only the entry
 * points declared there. Mode 0 is Modbus TCP (MBAP header), mode 1 is Modbus RTU (CRC behind). */
#include <stdint.h>

static uint8_t mode;
static uint16_t transaction;

static uint16_t crc16(const uint8_t *data, int length)
{
    uint16_t crc = 0xFFFF;
    for (int i = 0; i < length; i++) {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++)
            crc = (crc & 1) ? (uint16_t)((crc >> 1) ^ 0xA001) : (uint16_t)(crc >> 1);
    }
    return crc;
}

static void put16(uint8_t *p, uint16_t v) { p[0] = (uint8_t)(v >> 8); p[1] = (uint8_t)v; }

/* Writes the header, returns the offset of the function code. */
static int head(uint8_t *buffer, uint8_t slave)
{
    if (mode == 0) {
        put16(buffer, ++transaction);
        put16(buffer + 2, 0);
        buffer[6] = slave;
        return 7;
    }
    buffer[0] = slave;
    return 1;
}

/* Fills in the MBAP length or appends the CRC; returns the frame length. */
static uint32_t finish(uint8_t *buffer, int end)
{
    if (mode == 0) {
        put16(buffer + 4, (uint16_t)(end - 6));
        return (uint32_t)end;
    }
    uint16_t crc = crc16(buffer, end);
    buffer[end] = (uint8_t)crc;
    buffer[end + 1] = (uint8_t)(crc >> 8);
    return (uint32_t)(end + 2);
}

uint32_t ModbusStack_GetAPIMajorVersion(void) { return 1; }

uint32_t ModbusStack_GetAPIMinorVersion(void) { return 0; }

/* The caller passes the protocol as the second argument. */
uint32_t ModbusStack_init(uint16_t type, uint8_t protocol)
{
    (void)type;
    mode = protocol;
    return 0;
}

uint32_t ModbusStack_BuildReadRequest(uint8_t *buffer, uint16_t bufferLength, uint8_t slave, uint8_t function, uint16_t start, uint16_t length)
{
    if (bufferLength < 14) return 0;
    int p = head(buffer, slave);
    buffer[p] = function;
    put16(buffer + p + 1, start);
    put16(buffer + p + 3, length);
    return finish(buffer, p + 5);
}

uint32_t ModbusStack_BuildWriteRequest(uint8_t *buffer, uint16_t bufferLength, uint8_t slave, uint8_t function, uint16_t start, uint16_t value)
{
    if (bufferLength < 14) return 0;
    int p = head(buffer, slave);
    buffer[p] = function;
    put16(buffer + p + 1, start);
    /* A single coil is switched on by 0xFF00. */
    put16(buffer + p + 3, function == 5 ? (value ? 0xFF00 : 0) : value);
    return finish(buffer, p + 5);
}

/* Function 16: length registers. Function 15: length coils, one data byte per values entry. */
uint32_t ModbusStack_BuildWriteMultipleRequest(uint8_t *buffer, uint16_t bufferLength, uint8_t slave, uint8_t function, uint16_t start, const uint16_t *values, uint16_t length)
{
    int count = function == 15 ? (length + 7) / 8 : 2 * length;
    if (count > 246 || bufferLength < 9 + 7 + count) return 0;
    int p = head(buffer, slave);
    buffer[p] = function;
    put16(buffer + p + 1, start);
    put16(buffer + p + 3, length);
    buffer[p + 5] = (uint8_t)count;
    for (int i = 0; i < count; i++) {
        if (function == 15)
            buffer[p + 6 + i] = (uint8_t)values[i];
        else if (i % 2 == 0)
            put16(buffer + p + 6 + i, values[i / 2]);
    }
    return finish(buffer, p + 6 + count);
}

/* Reads slave and function code of an answer and, for a read answer, its registers (at most
 * dataSize). Returns 0 when the frame could be read, 1 otherwise. */
uint32_t ModbusStack_DecodeResponse(const uint8_t *buffer, uint16_t bufferLength, uint8_t *slave, uint8_t *function, uint16_t *length, uint16_t *data, uint8_t dataSize)
{
    int p = mode == 0 ? 7 : 1;
    if (bufferLength < p + 2) return 1;
    *slave = buffer[p - 1];
    *function = buffer[p];
    if (*function != 3 && *function != 4) {
        *length = 0;
        return (*function & 0x80) ? 1 : 0;
    }
    int registers = buffer[p + 1] / 2;
    if (bufferLength < p + 2 + 2 * registers) return 1;
    if (registers > dataSize) registers = dataSize;
    for (int i = 0; i < registers; i++)
        data[i] = (uint16_t)((buffer[p + 2 + 2 * i] << 8) | buffer[p + 3 + 2 * i]);
    *length = (uint16_t)registers;
    return 0;
}
