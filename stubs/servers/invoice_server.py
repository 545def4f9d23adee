#!/usr/bin/env python3
"""Stand-in for the invoice stamping service (setting ServerInvoice:UrlInvoice). A plain stand-in: it stamps
nothing with the tax authority, it answers from the request it got.

POST / (application/x-www-form-urlencoded), field "invoice" = JSON with method, cuenta, user, password and:
  method "nueva_factura": datos_factura (object), conceptos (list), cliente (object)
    -> 200 {id_transaccion, ifactura_total_processing_time,
            result: {retcode: "1", error: "", UUID: <new uuid4>, RFC, stampdate,
                     pdfBase64: <one-page PDF naming the invoice, receptor, concepts and total>,
                     data: <CFDI-like XML built from datos_factura, cliente and conceptos>}}
  method "cancelarCFDI": cancelaciones [{uuid, Motivo, FolioSustitucion}]
    -> 200 {..., result: {retcode: "1", error: "", data: <acuse XML with status 201 for each uuid>}}
       retcode "0" when the list is empty or a uuid is not a UUID (the error names it).
A missing "invoice" field, bad JSON, missing credentials (cuenta/user/password), missing parts or an unknown
method -> 200 with result.retcode "0" and result.error saying why (the code reads retcode and error).
Usage: invoice_server.py PORT
"""
import base64
import json
import sys
import time
import uuid
import xml.etree.ElementTree as ET
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

CFDI = "http://www.sat.gob.mx/cfd/4"
TFD = "http://www.sat.gob.mx/TimbreFiscalDigital"
ET.register_namespace("cfdi", CFDI)
ET.register_namespace("tfd", TFD)


def text(value):
    return ("true" if value else "false") if isinstance(value, bool) else str(value)


def singular(name):
    if name.endswith("nes"):
        return name[:-2]
    return name[:-1] if name.endswith("s") else name


def build(parent, name, value):
    """An object becomes an element whose scalar fields are attributes; a list becomes a wrapper element holding
    one element per item."""
    element = ET.SubElement(parent, "{%s}%s" % (CFDI, name))
    if isinstance(value, list):
        for item in value:
            build(element, singular(name), item)
        return element
    for key, field in value.items():
        if isinstance(field, (dict, list)):
            build(element, key, field)
        elif field is not None:
            element.set(key, text(field))
    return element


def total_of(invoice):
    header = invoice["datos_factura"]
    if header.get("Total") is not None:
        return float(header["Total"])
    return sum(float(concept.get("Importe") or 0) for concept in invoice["conceptos"])


def cfdi_xml(invoice, stamp_uuid, stamp_date):
    header = {k: v for k, v in invoice["datos_factura"].items() if not isinstance(v, (dict, list))}
    header.setdefault("Fecha", stamp_date)
    header["Total"] = "%.2f" % total_of(invoice)
    root = ET.Element("{%s}Comprobante" % CFDI, {k: text(v) for k, v in header.items() if v is not None})
    for key, value in invoice["datos_factura"].items():
        if isinstance(value, (dict, list)):
            build(root, key, value)
    build(root, "Receptor", invoice["cliente"])
    build(root, "Conceptos", invoice["conceptos"])
    complement = ET.SubElement(root, "{%s}Complemento" % CFDI)
    for extra in invoice.get("Complementos") or []:
        build(complement, "Complementos", extra)
    ET.SubElement(complement, "{%s}TimbreFiscalDigital" % TFD,
                  {"Version": "1.1", "UUID": stamp_uuid, "FechaTimbrado": stamp_date})
    return '<?xml version="1.0" encoding="UTF-8"?>\n' + ET.tostring(root, encoding="unicode")


def pdf_string(line):
    raw = line.encode("cp1252", "replace").decode("latin-1")
    return "(" + raw.replace("\\", "\\\\").replace("(", "\\(").replace(")", "\\)") + ")"


def invoice_pdf(invoice, stamp_uuid):
    header, client = invoice["datos_factura"], invoice["cliente"]
    lines = ["Factura %s%s" % (header.get("Serie") or header.get("serie_recibo") or "",
                               header.get("Folio") or header.get("folio_recibo") or ""),
             "UUID: " + stamp_uuid,
             "Receptor: %s (%s)" % (client.get("Nombre") or "", client.get("Rfc") or "")]
    for concept in invoice["conceptos"][:40]:
        lines.append("%s x %s  %s  %s" % (concept.get("Cantidad"), concept.get("ValorUnitario"),
                                          concept.get("descripcion") or concept.get("Descripcion") or "",
                                          concept.get("Importe")))
    lines.append("Total: %.2f %s" % (total_of(invoice), header.get("Moneda") or ""))
    stream = "BT /F1 10 Tf 14 TL 50 750 Td " + " ".join(pdf_string(l) + " '" for l in lines) + " ET"
    objects = ["<< /Type /Catalog /Pages 2 0 R >>",
               "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
               "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R "
               "/Resources << /Font << /F1 5 0 R >> >> >>",
               "<< /Length %d >>\nstream\n%s\nendstream" % (len(stream.encode("latin-1")), stream),
               "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"]
    out, offsets = "%PDF-1.4\n", []
    for number, body in enumerate(objects, 1):
        offsets.append(len(out.encode("latin-1")))
        out += "%d 0 obj\n%s\nendobj\n" % (number, body)
    xref = len(out.encode("latin-1"))
    out += "xref\n0 %d\n0000000000 65535 f \n" % (len(objects) + 1)
    out += "".join("%010d 00000 n \n" % offset for offset in offsets)
    out += "trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n" % (len(objects) + 1, xref)
    return base64.b64encode(out.encode("latin-1")).decode("ascii")


def failure(error):
    return {"retcode": "0", "error": error}


def new_invoice(invoice):
    if not isinstance(invoice.get("datos_factura"), dict) or not isinstance(invoice.get("conceptos"), list) \
            or not isinstance(invoice.get("cliente"), dict):
        return failure("Solicitud mal formada: faltan datos_factura, conceptos o cliente")
    stamp_uuid = str(uuid.uuid4()).upper()
    stamp_date = datetime.now().strftime("%Y-%m-%dT%H:%M:%S")
    try:
        return {"retcode": "1", "error": "", "UUID": stamp_uuid, "RFC": invoice["cliente"].get("Rfc"),
                "stampdate": stamp_date, "user": invoice["user"],
                "pdfBase64": invoice_pdf(invoice, stamp_uuid), "data": cfdi_xml(invoice, stamp_uuid, stamp_date)}
    except (ValueError, TypeError, AttributeError) as error:
        return failure("Solicitud mal formada: %s" % error)


def cancel(invoice):
    cancellations = invoice.get("cancelaciones")
    if not isinstance(cancellations, list) or not cancellations:
        return failure("Sin UUID para cancelar")
    acuse = ET.Element("Acuse", {"Fecha": datetime.now().strftime("%Y-%m-%dT%H:%M:%S")})
    for item in cancellations:
        folio = item.get("uuid") if isinstance(item, dict) else None
        try:
            uuid.UUID(str(folio))
        except ValueError:
            return failure("UUID no valido: %s" % folio)
        entry = ET.SubElement(acuse, "Folios", {"Motivo": text(item.get("Motivo") or "")})
        ET.SubElement(entry, "UUID").text = str(folio)
        ET.SubElement(entry, "EstatusUUID").text = "201"
    return {"retcode": "1", "error": "", "data": ET.tostring(acuse, encoding="unicode")}


def answer(body):
    started = time.time()
    transaction = "0"
    try:
        invoice = json.loads(parse_qs(body)["invoice"][0])
        if not isinstance(invoice, dict):
            raise ValueError("invoice no es un objeto")
        transaction = text(invoice.get("id_transaccion") or 0)
        if not all(invoice.get(key) for key in ("cuenta", "user", "password")):
            result = failure("Credenciales incompletas: cuenta, user y password son obligatorios")
        elif invoice.get("method") == "nueva_factura":
            result = new_invoice(invoice)
        elif invoice.get("method") == "cancelarCFDI":
            result = cancel(invoice)
        else:
            result = failure("Metodo no soportado: %s" % invoice.get("method"))
    except (KeyError, ValueError) as error:
        result = failure("Solicitud mal formada: %s" % error)
    return {"id_transaccion": transaction, "ifactura_total_processing_time": "%.3f" % (time.time() - started),
            "result": result}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8", "replace")
        payload = json.dumps(answer(body)).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
