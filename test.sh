#!/usr/bin/env bash
# Builds and starts the service as start.sh does, checks its jobs over HTTP, then stops it.
cd "$(dirname "$0")"
./start.sh &
trap 'kill $!' EXIT
url=http://127.0.0.1:8080/dbengine.asmx
for i in $(seq 300)
do
	wsdl=$(curl -sf "$url?WSDL") && break
	sleep 1
done
passed=0 failed=0

check()
{
	if [[ $2 == *"$3"* ]]
	then
		passed=$((passed+1))
	else
		failed=$((failed+1))
		echo "FAIL: $1: ${2:0:400}"
	fi
}

soap()
{
	curl -s -H 'Content-Type: text/xml; charset=utf-8' -H 'SOAPAction: "http://webservices.example/deptdb/webservices/get_shortest_path"' --data "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><get_shortest_path xmlns=\"http://webservices.example/deptdb/webservices/\">$1</get_shortest_path></soap:Body></soap:Envelope>" "$url"
}

check "service description" "$wsdl" 'targetNamespace="http://webservices.example/deptdb/webservices/"'
check "empty start" "$(curl -s "$url/get_shortest_path?start=&end=Lab")" ">Failure: Input Parameter Null<"
check "empty end" "$(soap '<start>Entrance</start><end></end>')" ">Failure: Input Parameter Null<"
# 10 direct, 5 through the Hall (node 114)
check "cheapest route, end first" "$(soap '<start>Entrance</start><end>Lab</end>')" ">3,114,1<"
check "no route" "$(soap '<start>Entrance</start><end>Store</end>')" "<get_shortest_pathResult />"
# the command alone, without the exception
check "name not in nodes" "$(soap '<start>Nowhere</start><end>Lab</end>')" ">Can't Execute Command: SELECT * FROM nodes WHERE node_name = @node_name<"
check "no start element, sent as NULL" "$(soap '<end>Lab</end>')" ">Can't Execute Command: SELECT * FROM nodes WHERE node_name = @node_name"
echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
