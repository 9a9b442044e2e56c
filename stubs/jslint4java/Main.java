/*
 * Stand-in for jslint4java (no package registry serves its jar).
 *
 * It takes jslint4java's command line, "java -jar jslint4java.jar [options] file.js ...", where an
 * option is "--name" (a boolean linter option set to true) or "--name value" for --indent, --maxerr,
 * --maxlen, --predef (comma-separated names) and --encoding (of the files). It prints each finding
 * in jslint4java's format "jslint:<file>:<line>:<col>:<message>" on standard output and exits with
 * 1 when there were any. Options that it or the linter refuse give jslint4java's usage text on
 * standard output. The linting itself is done by the npm package jshint, run with the machine's
 * node through lint.js beside this jar (build.sh puts both, and jshint, into bin/).
 */

import java.io.BufferedReader;
import java.io.File;
import java.io.IOException;
import java.io.InputStreamReader;
import java.io.OutputStream;
import java.nio.charset.Charset;
import java.nio.charset.StandardCharsets;
import java.nio.file.Files;
import java.nio.file.Paths;
import java.util.ArrayList;
import java.util.Arrays;
import java.util.List;

public final class Main {

    private static final List<String> VALUE_OPTIONS = Arrays.asList("indent", "maxerr", "maxlen", "predef", "encoding");

    public static void main(String[] args) throws Exception {
        List<String> options = new ArrayList<>();
        List<String> files = new ArrayList<>();
        Charset encoding = StandardCharsets.UTF_8;
        for (int i = 0; i < args.length; i++) {
            String arg = args[i];
            if (!arg.startsWith("-")) {
                files.add(arg);
                continue;
            }
            if (!arg.startsWith("--") || arg.equals("--help") || arg.equals("--")) {
                usage();
            }
            String name = arg.substring(2);
            if (!VALUE_OPTIONS.contains(name)) {
                options.add(name + "=true");
            }
            else if (i + 1 >= args.length) {
                usage();
            }
            else if (name.equals("encoding")) {
                encoding = Charset.forName(args[++i]);
            }
            else {
                options.add(name + "=" + args[++i]);
            }
        }
        if (files.isEmpty()) {
            usage();
        }

        File jarDir = new File(Main.class.getProtectionDomain().getCodeSource().getLocation().toURI()).getParentFile();
        boolean found = false;
        for (String file : files) {
            List<String> command = new ArrayList<>(Arrays.asList("node", new File(jarDir, "lint.js").getPath()));
            command.addAll(options);
            Process node = new ProcessBuilder(command).redirectError(ProcessBuilder.Redirect.INHERIT).start();
            try (OutputStream in = node.getOutputStream()) {
                in.write(new String(Files.readAllBytes(Paths.get(file)), encoding).getBytes(StandardCharsets.UTF_8));
            }
            // lint.js prints "line<TAB>col<TAB>message" per finding, or "option<TAB>name" for a refused option.
            try (BufferedReader out = new BufferedReader(new InputStreamReader(node.getInputStream(), StandardCharsets.UTF_8))) {
                String line;
                while ((line = out.readLine()) != null) {
                    String[] parts = line.split("\t", 3);
                    if (parts[0].equals("option")) {
                        usage();
                    }
                    System.out.println("jslint:" + file + ":" + parts[0] + ":" + parts[1] + ":" + parts[2]);
                    found = true;
                }
            }
            if (node.waitFor() != 0) {
                System.exit(2);
            }
        }
        System.exit(found ? 1 : 0);
    }

    private static void usage() {
        System.out.println("Usage: jslint4java [options] file.js ...");
        System.out.println("  --<name>           sets the linter option <name> to true");
        System.out.println("  --indent <n>, --maxerr <n>, --maxlen <n>");
        System.out.println("  --predef <a,b,...> names defined elsewhere");
        System.out.println("  --encoding <name>  encoding of the files (default UTF-8)");
        System.out.println("  --help             prints this text");
        System.exit(1);
    }
}
