# Builds the stand-ins in stubs/, the program and the tests; `make test` also runs the tests.
NUGET_PACKAGES ?= $(HOME)/.nuget/packages
RUN = MONO_IOMAP=all LD_LIBRARY_PATH=$(CURDIR)/stubs/bin

all: stubs/bin/user32.dll stubs/bin/QTMLClient.dll
	dotnet build Tests/Tests.csproj -c Release

stubs/bin/user32.dll: stubs/user32.c
	mkdir -p stubs/bin
	gcc -shared -fPIC -o $@ $<

stubs/bin/QTMLClient.dll: stubs/QTMLClient.c
	mkdir -p stubs/bin
	gcc -shared -fPIC -o $@ $< -ltag_c

test: all
	$(RUN) xvfb-run -a mono $(NUGET_PACKAGES)/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe Tests/bin/Release/net48/Tests.dll

.PHONY: all test
