/*
 * Stand-in for InsydeDCHU.dll, the BIOS settings DLL (a device this machine does not have).
 * Built with gcc into a shared object named InsydeDCHU.dll beside the program, which Mono loads
 * by that name. Its state is one binary file, dchu.bin, in the folder the program runs in; an
 * absent file reads as zeros and is created zero-filled at the first write:
 *   app-settings page P (0..15), offset O: byte P*256+O;
 *   WMI data of command C (0..255): 256 bytes at 4096+C*256.
 * Each call returns 1, or 0 for a page, command or range outside the file.
 */
#include <stdio.h>
#include <string.h>

#define STATE_FILE "dchu.bin"
#define PAGES_SIZE 4096
#define WMI_SIZE 256
#define STATE_SIZE (PAGES_SIZE + 256 * WMI_SIZE)

static int in_range(long start, int length, long end)
{
    return length >= 0 && start >= 0 && start + length <= end;
}

static int read_state(long position, int length, unsigned char *buffer)
{
    FILE *f = fopen(STATE_FILE, "rb");
    memset(buffer, 0, length);
    if (f == NULL)
        return 1;
    if (fseek(f, position, SEEK_SET) == 0)
        fread(buffer, 1, length, f);
    fclose(f);
    return 1;
}

static int write_state(long position, int length, const unsigned char *buffer)
{
    FILE *f = fopen(STATE_FILE, "r+b");
    if (f == NULL)
    {
        static const unsigned char zeros[STATE_SIZE];
        f = fopen(STATE_FILE, "w+b");
        if (f == NULL)
            return 0;
        fwrite(zeros, 1, STATE_SIZE, f);
    }
    fseek(f, position, SEEK_SET);
    fwrite(buffer, 1, length, f);
    fclose(f);
    return 1;
}

static long wmi_position(int command)
{
    return PAGES_SIZE + (long)command * WMI_SIZE;
}

int ReadAppSettings(int page, int offset, int length, unsigned char *buffer)
{
    if (page < 0 || page >= PAGES_SIZE / 256 || !in_range(offset, length, 256))
        return 0;
    return read_state(page * 256L + offset, length, buffer);
}

int WriteAppSettings(int page, int offset, int length, unsigned char *buffer)
{
    if (page < 0 || page >= PAGES_SIZE / 256 || !in_range(offset, length, 256))
        return 0;
    return write_state(page * 256L + offset, length, buffer);
}

int GetDCHU_Data_Buffer(int command, unsigned char *buffer)
{
    if (command < 0 || command > 255)
        return 0;
    return read_state(wmi_position(command), WMI_SIZE, buffer);
}

int GetDCHU_Data_Integer(int command, int *data)
{
    unsigned char bytes[4];
    if (command < 0 || command > 255)
        return 0;
    read_state(wmi_position(command), 4, bytes);
    *data = bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24);
    return 1;
}

int SetDCHU_Data(int command, unsigned char *buffer, int length)
{
    if (command < 0 || command > 255 || !in_range(0, length, WMI_SIZE))
        return 0;
    return write_state(wmi_position(command), length, buffer);
}
