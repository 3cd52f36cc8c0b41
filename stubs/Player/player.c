/* Stand-in for Unity's native player: a program that hosts Mono and runs the Launcher.exe beside it, so that
   the process's main module is the launcher itself; not Unity. */
#include <limits.h>
#include <stdio.h>
#include <unistd.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/mono-config.h>

int main(int argc, char *argv[])
{
    char path[PATH_MAX];
    ssize_t length = readlink("/proc/self/exe", path, sizeof path - 5);
    if (length < 0)
    {
        perror("/proc/self/exe");
        return 1;
    }
    snprintf(path + length, 5, ".exe");
    mono_config_parse(NULL);
    MonoDomain *domain = mono_jit_init(path);
    MonoAssembly *assembly = mono_domain_assembly_open(domain, path);
    if (assembly == NULL)
    {
        fprintf(stderr, "Cannot load %s\n", path);
        return 1;
    }
    argv[0] = path;
    return mono_jit_exec(domain, assembly, argc, argv);
}
